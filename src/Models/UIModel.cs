/*
 * Holds the settings for rendering an entity's form or list: which properties appear, in what
 * order and size, and whether they are hidden, read-only or required, plus enabled actions, export
 * formats, assets and filters. Callers first fill Properties and then call SetOrder, SetListOrder,
 * SetHide and similar methods. These look properties up by exact name, and most of them skip names
 * they cannot find. Two private counters shared by the ordering methods give each property the
 * next form or list position in call order. Actions and ActionButtons hold enabled flags that
 * CanActions and CanAction report, and the generic subclass adds the item list and a
 * filter-building helper.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SOLLAVO.Core.Api.Controllers;
using SOLLAVO.Core.Common.Entities;
using SOLLAVO.Core.Export;
using SOLLAVO.Core.My;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLLAVO.Core.Api.Models
{
    public class UIModel
    {
        private string tagTypeForm = "form";
        private string _UILayoutFile;
        private bool _OverrideChecked;
        private int _UIVersion = 1;
        private bool _UIVersionChecked;
        private bool _PropagateUseMode;
        private string _HeaderPartialView;
        private bool? _cleanLayout;
        /// <summary>
        /// The parameterless constructor always adds the four default export actions. ExportActions
        /// must be created before CreateDefaultActions runs, because that method adds straight into
        /// it.
        /// </summary>
        public UIModel()
        {
            ListSettings = new ListSettings();
            CssFiles = new List<string>();
            JsFiles = new List<string>();
            Permissions = new List<UIPermission>();
            CustomProperties = new List<CustomProperty>();
            ActionButtons = new List<ActionModel>();
            Properties = new List<PropertyDefinition>();
            ContextType = UIModelContextTypes.Items;
            ControllerName = "";
            Actions = new List<ActionModel>();
            ExportActions = new List<ExportActionModel>();
            ExportCustomActions = new List<ExportActionModel>();
            FilterViews = new List<UIFilterView>();
            CreateDefaultActions();
            ExtraData = new List<ExtraData>();
        }

        public bool IsMultiColumn { get; set; }

        /// <summary>
        /// Unlike the parameterless constructor, this one adds the default export actions only when
        /// createDefault is true, and otherwise leaves ExportActions empty. The controller name is
        /// taken as given, where the other constructor uses an empty string.
        /// </summary>
        public UIModel(bool createDefault, string controllerName)
        {
            CssFiles = new List<string>();
            JsFiles = new List<string>();
            Permissions = new List<UIPermission>();
            CustomProperties = new List<CustomProperty>();
            FilterViews = new List<UIFilterView>();
            ActionButtons = new List<ActionModel>();
            Properties = new List<PropertyDefinition>();
            ContextType = UIModelContextTypes.Items;
            ControllerName = controllerName;
            Actions = new List<ActionModel>();
            ExportActions = new List<ExportActionModel>();
            ExportCustomActions = new List<ExportActionModel>();
            ExtraData = new List<ExtraData>();
            ListSettings = new ListSettings();
            if (createDefault)
                CreateDefaultActions();
        }

        [JsonIgnore]
        public bool PreventEncryptKey { get; set; }

        [JsonIgnore]
        public string TagTypeForm { get { return tagTypeForm; } set { tagTypeForm = value; } }
        [JsonIgnore]
        public ListSettings ListSettings { get; set; }

        /// <summary>
        /// This is serialized even though Actions itself carries JsonIgnore, so the JSON gets only
        /// this compact summary. Each action becomes key:flag, and the entries are joined by '|'.
        /// Update, delete and create are shortened to u, d and c in any letter case, and other keys
        /// are kept verbatim. For example, an enabled "Update" and a disabled "Print" yield
        /// "u:1|Print:0", and an empty Actions list yields an empty string. Only Actions is read,
        /// not ActionButtons.
        /// </summary>
        public string CanActions
        {
            get
            {
                StringBuilder strCanActions = new StringBuilder();
                string actionKey = null;
                int Enabled = 1;
                foreach (ActionModel action in Actions)
                {
                    // ToLower is called on every key, so each action in Actions needs a non-null
                    // ActionKey.
                    switch (action.ActionKey.ToLower())
                    {
                        case "update":
                            actionKey = "u";
                            break;
                        case "delete":
                            actionKey = "d";
                            break;
                        case "create":
                            actionKey = "c";
                            break;
                        default:
                            actionKey = action.ActionKey;
                            break;
                    }
                    if (action.Enabled)
                    {
                        Enabled = 1;
                    }
                    else
                    {
                        Enabled = 0;
                    }
                    // The separator goes before every entry except the first, so the result never
                    // ends with '|'.
                    if (strCanActions.Length > 0)
                    {
                        strCanActions.Append("|");
                    }
                    strCanActions.Append(string.Format("{0}:{1}", actionKey, Enabled.ToString()));
                }

                return strCanActions.ToString();
            }

        }

        [JsonIgnore]
        public List<string> CssFiles { get; set; }
        [JsonIgnore]
        public List<string> JsFiles { get; set; }
        [JsonIgnore]
        public string FooterPartialView { get; set; }
        [JsonIgnore]
        public PropertyDefinition PropertyForActions { get; set; }
        [JsonIgnore]
        public ActionButtonsType ActionButtonsType { get; set; }
        /// <summary>
        /// The public AddEmptyField overloads all pass missing values on as null to the private
        /// four-argument version, and none of them marks the field as the actions column.
        /// </summary>
        public void AddEmptyField()
        {
            AddEmptyField(null, null);
        }
        public void AddEmptyField(HorizontalFieldSizes? size)
        {
            AddEmptyField(size, null);
        }

        public void AddEmptyField(HorizontalFieldSizes? size, string propertyName, string partialView)
        {
            AddEmptyField(size, propertyName, false, partialView);
        }

        public void AddEmptyField(HorizontalFieldSizes? size, string propertyName)
        {
            AddEmptyField(size, propertyName, false);
        }

        /// <summary>
        /// Adds a placeholder column with a generated name and records it in PropertyForActions. A
        /// later call replaces that reference but leaves the earlier placeholder in Properties.
        /// </summary>
        public void AddColumnForActions()
        {
            AddEmptyField(null, true);
        }
        private void AddEmptyField(HorizontalFieldSizes? size, bool isForActions)
        {
            AddEmptyField(size, null, isForActions);
        }

        private void AddEmptyField(HorizontalFieldSizes? size, string propertyName, bool? isForActions)
        {
            AddEmptyField(size, propertyName, isForActions, null);
        }

        /// <summary>
        /// Builds a dynamic "include" placeholder, appends it to Properties, then orders it at once
        /// so it takes the next form position. Without a size it goes through the plain SetOrder.
        /// With a size it goes through the sized SetOrder, which also turns on IsMultiColumn.
        /// </summary>
        private void AddEmptyField(HorizontalFieldSizes? size, string propertyName, bool? isForActions, string partialView)
        {
            PropertyDefinition pdAdd = new PropertyDefinition();
            pdAdd.TypeName = "include";
            pdAdd.MaxLength = 255;
            pdAdd.IsDynamic = true;
            if (!string.IsNullOrEmpty(partialView))
                pdAdd.PartialViewName = partialView;
            // A missing name is replaced by "a" plus the first 10 hex digits of a new GUID with
            // the dashes removed, giving an 11-character name.
            if (string.IsNullOrEmpty(propertyName))
                pdAdd.PropertyName = "a" + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10);
            else
                pdAdd.PropertyName = propertyName;
            pdAdd.RemoveLayout = true;
            if (isForActions.HasValue && isForActions.Value)
                this.PropertyForActions = pdAdd;
            // The placeholder is added before SetOrder runs, because SetOrder finds the property
            // by name in Properties and would do nothing otherwise.
            Properties.Add(pdAdd);
            if (size.HasValue)
                SetOrder(pdAdd.PropertyName, size.Value);
            else
                SetOrder(pdAdd.PropertyName);
        }

        /// <summary>
        /// Unknown field names are ignored, and only the first property with a matching,
        /// case-sensitive name is changed; the other name-based setters behave the same way.
        /// </summary>
        public void SetType(string fieldName, FieldType type)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == fieldName);
            if (pdExt != null)
            {
                pdExt.FieldType = type;
            }
        }

        [JsonIgnore]
        public ControllerBase Controller { get; set; }
        [JsonIgnore]
        public ContextRequest ContextRequest { get; set; }

        /// <summary>
        /// Each name is looked up separately. Names not in Properties are skipped without error,
        /// and an empty argument list changes nothing.
        /// </summary>
        public void SetReadOnly(params string[] propertyNames)
        {
            foreach (var propName in propertyNames)
            {
                PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propName);
                if (pdExt != null)
                {
                    pdExt.IsReadOnly = true;
                }
            }
        }

        public void SetEditable(params string[] propertyNames)
        {
            foreach (var propName in propertyNames)
            {
                PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propName);
                if (pdExt != null)
                {
                    pdExt.IsReadOnly = false;
                }
            }
        }

        [JsonIgnore]
        public bool RemoveMoreInfoRelated { get; set; }
        public bool RemoveFilter { get; set; }
        public bool RemoveExport { get; set; }
        [JsonIgnore]
        public bool HideFilterViews { get; set; }
        [JsonIgnore]
        public ExportSettings ExportSettings { get; set; }
        [JsonIgnore]
        public bool NewUILayoutTool { get; set; }

        /// <summary>
        /// Hiding goes through SetHide, which also resets GetData (true only for identifier
        /// properties). Showing only clears IsHidden and leaves GetData and the orders as they
        /// were.
        /// </summary>
        public void SetVisibleAll(bool visible)
        {
            if (visible == false)
                Properties.ForEach(p => { SetHide(p.PropertyName); });
            else
            {
                Properties.ForEach(p => { p.IsHidden = false; });
            }
        }

        /// <summary>
        /// This only clears IsHidden; unlike SetOrder, it assigns no position.
        /// </summary>
        public void SetVisible(string propertyName)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                pdExt.IsHidden = false;
            }
        }


        public List<CustomProperty> CustomProperties { get; set; }

        public string HtmlContent { get; set; }
        [JsonIgnore]
        public bool PropagateUseMode
        {
            get
            {
                return _PropagateUseMode;
            }
            // UseMode is read at the moment propagation turns on, so it must already hold its
            // final value. Navigation properties added later, and later UseMode changes, are not
            // reflected in the links. Turning propagation off leaves the appended text in place,
            // and turning it on again afterwards appends it a second time.
            set
            {
                // The use mode is added to the links once, when propagation is first turned on.
                var propagate = value && !_PropagateUseMode;
                _PropagateUseMode = value;
                // The filter tests propagate inside the lambda, so when propagation is unchanged
                // or turning off, the loop finds no matches. For example, a link "/x?id=5" with
                // UseMode "view" becomes "/x?id=5&usemode=view".
                foreach (var property in this.Properties.Where(p => propagate && p.IsNavigationPropertyMany))
                {
                    property.Link += "&usemode=" + this.UseMode;
                }
            }
        }

        [JsonIgnore]
        public bool RemoveTitleSpace { get; set; }
        public string OverrideApp { get; set; }
        [JsonIgnore]
        public bool IsPartialView { get; set; }
        [JsonIgnore]
        public bool DisableNavigationMenu { get; set; }
        [JsonIgnore]
        public string BodyPartialView { get; set; }
        public string BodyContent { get; set; }
        public string HeaderScript { get; set; }
        [JsonIgnore]
        public bool UIHeaderInclude { get; set; }
        [JsonIgnore]
        public string UIListFooter { get; set; }
        [JsonIgnore]
        public string HeaderPartialView
        {
            get
            {
                return _HeaderPartialView;
            }
            // A non-null value also sets UIHeaderInclude. Assigning null afterwards clears the
            // view name but leaves UIHeaderInclude true.
            set
            {
                _HeaderPartialView = value;
                if (value != null)
                    UIHeaderInclude = true;
            }
        }
        [JsonIgnore]
        public object BusinessObject { get; set; }
        [JsonIgnore]
        public bool HideSearch { get; set; }
        public bool? IsNew { get; set; }
        public string ActionName { get; set; }
        public string ModuleKey { get; set; }
        public string ModuleNamespace { get; set; }
        public string PropertyKeyName { get; set; }
        public string EntityKey { get; set; }
        public string EntitySetName { get; set; }
        public string Comments { get; set; }
        [JsonIgnore]
        public string AreaAction { get; set; }
        public string ControllerAction { get; set; }
        public bool ForcePopUp { get; set; }
        public string Id { get; set; }
        [JsonIgnore]
        public bool ShowAutoSave { get; set; }
        [JsonIgnore]
        public string DefaultFilterView { get; set; }

        [JsonIgnore]
        public List<string> LocalizableDataLanguages { get; set; }

        [JsonIgnore]
        public List<ExtraData> ExtraData { get; set; }

        /// <summary>
        /// Turns the property into a simple drop-down and stores its options in ExtraData under the
        /// property name. Each call appends another customRel entry and another ExtraData entry
        /// rather than replacing the earlier ones.
        /// </summary>
        public void SetNavigation(string propertyName, List<NameValue> selectList)
        {
            PropertyDefinition pdExt = Properties.Find(p => p.PropertyName == propertyName);

            if (pdExt != null)
            {
                pdExt.IsNavigationProperty = true;
                pdExt.CustomProperties.Add(new CustomProperty() { Name = "customRel", Value = "true" });
                pdExt.NavigationPropertyType = NavigationPropertyTypes.SimpleDropDown;
                ExtraData.Add(new ExtraData() { PropertyName = propertyName, Data = selectList });
            }
        }

        /// <summary>
        /// This marks the property the same way as SetNavigation, but as an autocomplete with no
        /// ExtraData entry. Repeated calls also add repeated customRel entries.
        /// </summary>
        public void SetNavigationOnDemand(string propertyName)
        {
            PropertyDefinition pdExt = Properties.Find(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                pdExt.IsNavigationProperty = true;
                pdExt.CustomProperties.Add(new CustomProperty() { Name = "customRel", Value = "true" });
                pdExt.NavigationPropertyType = NavigationPropertyTypes.Autocomplete;
            }
        }

        [JsonIgnore]
        public List<UIFilterView> FilterViews { get; set; }

        /// <summary>
        /// These are the counters for the next form and list positions. Both start at 1, and each
        /// ordered property receives the counter plus one, so the first gets 2. They last for the
        /// model's lifetime and only grow.
        /// </summary>
        private int indexProp = 1;
        private int indexPropList = 1;
        /// <summary>
        /// FilterStart therefore starts as an empty string, not null, until a caller sets it.
        /// </summary>
        private string _FilterStart = "";
        public bool UseCustomListTemplate { get; set; }
        public string CreateActionName { get; set; }
        public string DetailsActionName { get; set; }
        public string PrincipalActionName { get; set; }
        [JsonIgnore]
        public List<ActionModel> ActionButtons { get; set; }

        /// <summary>
        /// This checks only ActionButtons, by exact, case-sensitive key. A key with no button
        /// counts as allowed, so unknown keys return true.
        /// </summary>
        public bool CanAction(string actionKey)
        {
            bool canExecute = true;
            ActionModel action = ActionButtons.FirstOrDefault(p => p.ActionKey == actionKey);

            if (action != null)
            {
                canExecute = action.Enabled;
            }
            return canExecute;
        }


        public void SetAction(string actionKey, bool enabled)
        {
            SetAction(actionKey, enabled, null);
        }

        /// <summary>
        /// Keys c, d, u and export-list, and any key already in ActionButtons, are kept in
        /// ActionButtons. All other keys go to Actions, which reuses a matching entry or adds a new
        /// one. A non-empty title replaces an existing title, but a newly created action gets no
        /// title even when one is passed.
        /// </summary>
        public void SetAction(string actionKey, bool enabled, string title)
        {
            ActionModel action = ActionButtons.FirstOrDefault(p => p.ActionKey == actionKey);
            // The lookup in ActionButtons happens first, so a custom key already there is updated
            // in place and never copied into Actions.
            if (action == null
                && actionKey != "c"
                && actionKey != "d"
                && actionKey != "u"
                && actionKey != "d"
                && actionKey != "export-list")
            {
                action = Actions.FirstOrDefault(p => p.ActionKey == actionKey);
                if (action != null && !string.IsNullOrEmpty(title))
                {
                    action.Title = title;
                }
                if (action != null)
                {
                    action.Enabled = enabled;
                }
                else
                {
                    action = new ActionModel();
                    action.ActionKey = actionKey;
                    action.Enabled = enabled;
                    Actions.Add(action);
                }
            }
            else
            {
                if (action != null && !string.IsNullOrEmpty(title))
                {
                    action.Title = title;
                }
                if (action != null)
                {
                    action.Enabled = enabled;
                }
                else
                {
                    action = new ActionModel();
                    action.ActionKey = actionKey;
                    action.Enabled = enabled;
                    ActionButtons.Add(action);
                }

            }

        }

        public string TitleForm { get; set; }
        public string UseMode { get; set; }
        [JsonIgnore]
        public UIModelContextTypes ContextType { get; set; }
        public List<UIPermission> Permissions { get; set; }
        public string ControllerName { get; set; }

        /// <summary>
        /// All the form and list ordering overloads reach the five-argument SetOrder and differ
        /// only in which counter they advance.
        /// </summary>
        public void SetOrder(string propertyName)
        {
            SetOrder(propertyName, null, null);
        }
        public void SetOrder(string propertyName, string labelText)
        {
            SetOrder(propertyName, null, null, labelText);
        }
        public void SetListOrder(string propertyName)
        {
            SetListOrder(propertyName, null, null);
        }
        public void SetListOrder(string propertyName, string labelText)
        {
            SetListOrder(propertyName, null, null, labelText);
        }

        public void SetListOrder(string propertyName, Int32 maxLength)
        {
            SetListOrder(propertyName, null, maxLength);
        }
        public void SetListOrder(string propertyName, bool? isDefaultProperty)
        {
            SetListOrder(propertyName, isDefaultProperty, null);
        }
        public void SetListOrder(string propertyName, bool? isDefaultProperty, Int32? maxLength)
        {
            SetListOrder(propertyName, isDefaultProperty, maxLength, null);
        }
        public void SetListOrder(string propertyName, bool? isDefaultProperty, Int32? maxLength, string labelText)
        {
            SetOrder(true, propertyName, isDefaultProperty, maxLength, labelText);
        }


        public void SetOrder(string propertyName, Int32 maxLength)
        {
            SetOrder(propertyName, null, maxLength);
        }
        public void SetOrder(string propertyName, bool? isDefaultProperty)
        {
            SetOrder(propertyName, isDefaultProperty, null);
        }
        public void SetOrder(string propertyName, bool? isDefaultProperty, Int32? maxLength)
        {
            SetOrder(propertyName, isDefaultProperty, maxLength, null);
        }
        public void SetOrder(string propertyName, bool? isDefaultProperty, Int32? maxLength, string labelText)
        {
            SetOrder(false, propertyName, isDefaultProperty, maxLength, labelText);
        }

        /// <summary>
        /// Unhides the property, gives it the next position from the form or list counter, then
        /// advances that counter. For example, with no earlier calls, SetOrder("Name") sets Order
        /// to 2, and SetListOrder("Name") also sets ListOrder to 2, because the counters are
        /// independent. A name that is not found leaves both counters unchanged, and calling again
        /// for the same property moves it to a later position.
        /// </summary>
        public void SetOrder(bool isForList, string propertyName, bool? isDefaultProperty, Int32? maxLength, string labelText)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                pdExt.IsHidden = false;
                // Many-navigation properties that are placed in order also get ChildsInDetails set
                // to true.
                if (pdExt.IsNavigationPropertyMany)
                {
                    pdExt.ChildsInDetails = true;
                }
                if (!string.IsNullOrWhiteSpace(labelText)) { pdExt.PropertyDisplayName = labelText; }
                if (isForList)
                    pdExt.ListOrder = indexPropList + 1;
                else
                    pdExt.Order = indexProp + 1;

                // The max length applies only in the View and Items contexts. Items is the default
                // set by both constructors, and in other contexts the value is dropped.
                if (maxLength.HasValue)
                {
                    if (this.ContextType == UIModelContextTypes.View || this.ContextType == UIModelContextTypes.Items)
                    {
                        pdExt.MaxLengthInList = maxLength;
                    }
                }
                if (isDefaultProperty.HasValue)
                {
                    pdExt.IsDefaultProperty = isDefaultProperty.Value;
                }
                if (isForList == false)
                    indexProp = indexProp + 1;
                else
                    indexPropList = indexPropList + 1;
            }
        }

        /// <summary>
        /// This updates the value of a custom property with the same name or appends a new one, so
        /// repeated calls keep a single entry per name.
        /// </summary>
        public void SetCustomProperty(string propertyName, string customPropertyName, string customPropertyValue)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                CustomProperty cpExisting = pdExt.CustomProperties.FirstOrDefault(p => p.Name == customPropertyName);
                bool isNew = false;
                if (cpExisting == null)
                {
                    cpExisting = new CustomProperty();
                    isNew = true;
                }

                cpExisting.Name = customPropertyName;
                cpExisting.Value = customPropertyValue;
                if (isNew)
                {
                    pdExt.CustomProperties.Add(cpExisting);
                }
            }
        }
        /// <summary>
        /// Any explicit size switches the model to a multi-column layout. The size is stored as the
        /// enum's integer value, and the property's order and visibility are left alone.
        /// </summary>
        public void SetSize(string propertyName, HorizontalFieldSizes size)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                if (!IsMultiColumn)
                    IsMultiColumn = true;
                pdExt.HorizontalSize = (int)size;
            }
        }

        public void SetHide(string propertyName)
        {
            SetHide(propertyName, false);
        }
        /// <summary>
        /// The property must already be in Properties, since each Find result is used without a
        /// null check. Dates become from-date and to-date in yyyy-MM-dd form, and either bound may
        /// be null. Amount bounds are added only when both are non-null and of the same type,
        /// Decimal or Int32, so a Decimal paired with an Int32 adds nothing. Each call appends
        /// entries without removing earlier ones.
        /// </summary>
        public void SetRangeValidation(string propertyName, object from, object to)
        {
            if ((from is DateTime) || (to is DateTime))
            {
                if (from != null)
                {
                    CustomProperty cp = new CustomProperty();
                    cp.Name = "from-date";
                    cp.Value = ((DateTime)from).ToString("yyyy-MM-dd");
                    this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
                }
                if (to != null)
                {
                    CustomProperty cp = new CustomProperty();
                    cp.Name = "to-date";
                    cp.Value = ((DateTime)to).ToString("yyyy-MM-dd");
                    this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
                }
            }

            if ((from is Decimal) && (to is Decimal) && (from != null && to != null))

            {
                CustomProperty cp = new CustomProperty();
                cp.Name = "from-amount";
                // Decimal.ToString without a format provider uses the current culture, so the
                // decimal separator follows the thread's culture.
                cp.Value = ((Decimal)from).ToString();
                this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
                cp = new CustomProperty();
                cp.Name = "to-amount";
                cp.Value = ((Decimal)to).ToString();
                this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
            }

            if ((from is Int32) && (to is Int32) && (from != null && to != null))
            {
                CustomProperty cp = new CustomProperty();
                cp.Name = "from-amount";
                cp.Value = ((Int32)from).ToString();
                this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
                cp = new CustomProperty();
                cp.Name = "to-amount";
                cp.Value = ((Int32)to).ToString();
                this.Properties.Find(p => p.PropertyName == propertyName).CustomProperties.Add(cp);
            }
        }
        public void SetRequired(params string[] propertyNames)
        {
            SetRequired(true, propertyNames);
        }
        /// <summary>
        /// Sets or clears IsRequired for each name, and names not in Properties are skipped.
        /// </summary>
        public void SetRequired(bool isRequired, params string[] propertyNames)
        {
            foreach (var prop in propertyNames)
            {
                PropertyDefinition pd = this.Properties.Find(p => p.PropertyName == prop);
                if (pd != null)
                {
                    pd.IsRequired = isRequired;
                }
            }
        }
        /// <summary>
        /// Hidden identifier properties always get GetData true, whatever getJsonData says. Other
        /// properties take the flag, which the single-argument SetHide passes as false.
        /// </summary>
        public void SetHide(string propertyName, bool getJsonData = false)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);

            if (pdExt != null)
            {
                pdExt.IsHidden = true;
                if (pdExt.SystemProperty == SystemProperties.Identifier)
                {
                    pdExt.GetData = true;
                }
                else
                {
                    pdExt.GetData = getJsonData;
                }
            }
        }

        public void SetOrder(string propertyName, HorizontalFieldSizes size)
        {
            SetOrder(propertyName, size, null);
        }

        /// <summary>
        /// This form ordering shares the form counter with the other SetOrder overloads, so mixing
        /// them gives one continuous sequence. It also turns on IsMultiColumn and stores the size
        /// as its integer value, but it takes no max length or default flag.
        /// </summary>
        public void SetOrder(string propertyName, HorizontalFieldSizes size, string labelText)
        {
            PropertyDefinition pdExt = Properties.FirstOrDefault(p => p.PropertyName == propertyName);
            if (pdExt != null)
            {
                if (!IsMultiColumn)
                    IsMultiColumn = true;
                pdExt.IsHidden = false;
                pdExt.HorizontalSize = (int)size;
                if (!string.IsNullOrWhiteSpace(labelText)) { pdExt.PropertyDisplayName = labelText; }
                pdExt.Order = indexProp + 1;
                if (pdExt.IsNavigationPropertyMany)
                {
                    pdExt.ChildsInDetails = true;
                }
                indexProp = indexProp + 1;
            }
        }
        public List<PropertyDefinition> Properties { get; set; }
        public string FilterStart { get { return _FilterStart; } set { _FilterStart = value; } }
        public string FilterCustom { get; set; }

        /// <summary>
        /// Retitles only the update and create buttons already in ActionButtons. If neither exists,
        /// nothing changes and no button is created.
        /// </summary>
        public void SetTextPrincipalButton(string text)
        {
            foreach (var actionButton in this.ActionButtons.Where(p => p.ActionKey == "u" || p.ActionKey == "c"))
            {
                actionButton.Title = text;
            }
        }
        [JsonIgnore]
        public List<ActionModel> Actions { get; set; }
        [JsonIgnore]
        public List<ExportActionModel> ExportActions { get; set; }
        [JsonIgnore]
        public List<ExportActionModel> ExportCustomActions { get; set; }

        public string SortBy { get; set; }

        /// <summary>
        /// This is written to JSON as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public UIModelSortDirection SortDirection { get; set; } 
        /// <summary>
        /// Registers four download exports that share the key Download and differ by format: xlsx,
        /// xml, csv and pdf, in that order. Entries are appended without checking for existing
        /// ones.
        /// </summary>
        private void CreateDefaultActions()
        {

            string actionKeyDownload = "Download";
            ExportActionModel action = new ExportActionModel();
            action.Format = "xlsx";
            action.ActionKey = actionKeyDownload;
            action.Title = "Microsoft Office Excel";
            ExportActions.Add(action);

            action = new ExportActionModel();
            action.ActionKey = actionKeyDownload;
            action.Format = "xml";
            action.Title = "XML";
            ExportActions.Add(action);

            action = new ExportActionModel();
            action.ActionKey = actionKeyDownload;
            action.Format = "csv";
            action.Title = "CSV";
            ExportActions.Add(action);

            action = new ExportActionModel();
            action.ActionKey = actionKeyDownload;
            action.Format = "pdf";
            action.Title = "PDF";
            ExportActions.Add(action);
        }
    }

    /// <summary>
    /// Adds the typed item list. The parameterless constructor runs the base parameterless
    /// constructor and so always gets the default export actions, while the other constructor
    /// passes createDefault through.
    /// </summary>
    public class UIModel<T> : UIModel where T : class
    {
        public UIModel(bool createDefault, string controllerName)
            : base(createDefault, controllerName)
        {
            Items = new List<T>();
        }

        public UIModel()
        {
            Items = new List<T>();
        }

        public List<T> Items { get; set; }

        /// <summary>
        /// Joins the query onto the existing start filter with AND. For example, FilterStart
        /// "Status=1" plus query "Type=2" gives "Status=1 AND Type=2", and with an empty
        /// FilterStart the result is just "Type=2". A null or empty query leaves FilterStart
        /// unchanged. The text is joined as it is, with no parentheses around either part.
        /// </summary>
        public void FilterStartAddQuery(string query)
        {
            StringBuilder currentFilter = new StringBuilder();
            if (!string.IsNullOrEmpty(query))
            {
                if (!string.IsNullOrEmpty(this.FilterStart))
                {
                    currentFilter.Append(this.FilterStart);
                    currentFilter.Append(" AND ");
                }

                currentFilter.Append(query);
                this.FilterStart = currentFilter.ToString();
            }
        }

        public string PartialView { get; set; }
        public string PartialChildsView { get; set; }
    }
}
