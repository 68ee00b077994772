/*
 * Tests the screen-model helpers that shape list output and form metadata. ItemsController exposes
 * the protected controller helpers, and its GetByForShow override always returns ListModel, so the
 * list helpers serialize a fixed one-item model. The remaining tests call UIModel's setters for
 * order, actions, visibility, validation and added fields, then check the resulting property
 * definitions. The last test checks the state a PropertyDefinition derives from its own settings.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SOLLAVO.Core.Api;
using SOLLAVO.Core.Api.Controllers;
using SOLLAVO.Core.Api.Models;
using SOLLAVO.Core.Entities.Metadata;
using SOLLAVO.Core.My;
using Xunit;

namespace BackEnd.Tests
{
    public class Item : ModelBase
    {
        public string Name { get; set; }
        public string Secret { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// The RelationFilterable attribute makes GetUIModel mark Customer as a navigation property
        /// and add a CustomerText companion after it.
        /// </summary>
        [RelationFilterable(DataClassProvider = typeof(object))]
        public string Customer { get; set; }
    }

    /// <summary>
    /// An entity controller whose list hook answers one item, with the protected helpers opened.
    /// </summary>
    public class ItemsController : ControllerBase<Item>
    {
        public ItemsController(string query)
        {
            // A bare HttpContext and RouteData let the controller run outside a request pipeline.
            // The query string set next is what the helpers read, such as fields=Name.
            ControllerContext = new ControllerContext() { HttpContext = new DefaultHttpContext(), RouteData = new Microsoft.AspNetCore.Routing.RouteData() };
            ControllerContext.HttpContext.Request.QueryString = new QueryString(query);
            IsRESTRequest = true;
        }

        public static UIModel<Item> ListModel()
        {
            var model = new UIModel<Item>() { ContextType = UIModelContextTypes.Items };
            // Name has ten characters against MaxLengthInList 3, so list output becomes "abc...".
            // Code is hidden but has GetData set, and it still appears in the output.
            model.Items.Add(new Item() { Id = "1", Name = "abcdefghij", Secret = "s", Code = "c" });
            model.Properties.Add(new PropertyDefinition() { PropertyName = "Name", IsHidden = false, MaxLengthInList = 3 });
            model.Properties.Add(new PropertyDefinition() { PropertyName = "Secret", IsHidden = false });
            model.Properties.Add(new PropertyDefinition() { PropertyName = "Code", IsHidden = true, GetData = true });
            return model;
        }

        protected override UIModel<Item> GetByForShow(string filter, int? pageSize, int? page, string orderBy, string orderDir, ContextRequest contextRequest, params object[] extraParams)
        {
            return ListModel();
        }

        /// <summary>
        /// Passes empty or null filter, paging and ordering, and returns only the JSON text of the
        /// result.
        /// </summary>
        public string List() => GetByJsonBase("", null, null, null, null).Content;
        public UIModel Describe(object model, string[] properties) => GetUIModel(model, properties);
        public PropertyDefinition Copy(PropertyDefinition property, string usemode, string query) => GetCopyProperty(property, usemode, query);
    }

    public class ScreenTests : IClassFixture<AppFactory>
    {
        /// <summary>
        /// A controller reads the store, as in a request, so the program runs beside it.
        /// </summary>
        public ScreenTests(AppFactory app)
        {
            // Starting the server here creates the store that the controllers read.
            app.StartServer();
        }

        [Fact]
        public void SmartJsonSerializeWritesOnlyVisibleFieldsAndId()
        {
            var requestNamingName = new ContextRequest();
            requestNamingName.CustomQuery.SpecificProperties.Add("Name");

            // Given only the model, every field plus Id is written. Naming Name in
            // SpecificProperties narrows the output to Name and Id. The overload with true writes
            // only a null Id.
            Assert.Equal("[{\"Name\":\"abcdefghij\",\"Secret\":\"s\",\"Code\":\"c\",\"Id\":\"1\"}]", Utils.SmartJsonSerialize(ItemsController.ListModel()));
            Assert.Equal("[{\"Name\":\"abcdefghij\",\"Id\":\"1\"}]", Utils.SmartJsonSerialize(ItemsController.ListModel(), requestNamingName, false));
            Assert.Equal("{\"Id\":null}", Utils.SmartJsonSerialize(ItemsController.ListModel(), true));
        }

        [Fact]
        public void GetByJsonBaseTruncatesInListsAndKeepsOnlyTheRequestedFields()
        {
            // fields=Name keeps only Name and Id. In both cases the list truncation from
            // MaxLengthInList applies.
            Assert.Equal("{\"status\":\"success\", \"data\" :[{\"Name\":\"abc...\",\"Id\":\"1\"}]}", new ItemsController("?fields=Name").List());
            Assert.Equal("{\"status\":\"success\", \"data\" :[{\"Name\":\"abc...\",\"Secret\":\"s\",\"Code\":\"c\",\"Id\":\"1\"}]}", new ItemsController("").List());
        }

        [Fact]
        public void GetUIModelDescribesTheModelsOwnPropertiesWithATextCompanion()
        {
            var controller = new ItemsController("");

            var all = controller.Describe(new Item(), null);
            var named = controller.Describe(new Item(), new[] { "Code", "Name" });

            // The model's own four properties are numbered 1 to 4, and the CustomerText companion
            // has no order.
            Assert.Equal(new[] { "Name", "Secret", "Code", "Customer", "CustomerText" }, all.Properties.Select(p => p.PropertyName));
            Assert.Equal(new int?[] { 1, 2, 3, 4, null }, all.Properties.Select(p => p.Order));
            Assert.True(all.Properties[3].IsNavigationProperty);
            Assert.Equal(UIModelContextTypes.EditForm, all.ContextType);
            // The requested names come back in declaration order, not in the order they were asked
            // for.
            Assert.Equal(new[] { "Name", "Code" }, named.Properties.Select(p => p.PropertyName));
        }

        [Fact]
        public void GetCopyPropertyRenamesByUseModeAndReplacesOneQuery()
        {
            var source = new PropertyDefinition() { PropertyName = "Name", TypeName = "String" };
            source.CustomProperties.Add(new CustomProperty() { Name = "query", Value = "old" });
            source.CustomProperties.Add(new CustomProperty() { Name = "format", Value = "short" });

            var copy = new ItemsController("").Copy(source, "mini", "a=1");

            Assert.Equal("Name_mini", copy.PropertyName);
            Assert.Equal("mini", copy.UseMode);
            Assert.Equal("String", copy.TypeName);
            // The existing query entry is removed and the new one is appended after format.
            Assert.Equal(new[] { "format=short", "query=a=1" }, copy.CustomProperties.Select(p => p.Name + "=" + p.Value));
            // The source keeps its name and custom properties, so the helper works on a copy.
            Assert.Equal("Name", source.PropertyName);
            Assert.Equal(new[] { "query=old", "format=short" }, source.CustomProperties.Select(p => p.Name + "=" + p.Value));
        }

        /// <summary>
        /// Builds a bare UIModel whose properties carry only the given names.
        /// </summary>
        private static UIModel ModelOf(params string[] names)
        {
            var model = new UIModel();
            model.Properties.AddRange(names.Select(p => new PropertyDefinition() { PropertyName = p }));
            return model;
        }

        [Fact]
        public void SetOrderCountsFormAndListPlacesApartAndKeepsWidthsOnlyInListViews()
        {
            var model = ModelOf("A", "B", "C");

            // Orders are counted apart for form and list: the form orders come out as 2 and 3, and
            // the list orders as 3 to 5.
            model.SetOrder("A", 10);
            // An unknown name changes no property.
            model.SetOrder("missing");
            model.SetOrder("B", HorizontalFieldSizes.H_50_Percent, "Bee");
            model.SetListOrder("C", true, 20);
            model.ContextType = UIModelContextTypes.View;
            // The width 30 is kept because the context is View. B's 40 under EditForm is dropped,
            // and C's later call without a width leaves its earlier 20.
            model.SetListOrder("A", 30);
            model.ContextType = UIModelContextTypes.EditForm;
            model.SetListOrder("B", 40);
            model.SetListOrder("C");

            Assert.Equal(new int?[] { 2, 3, null }, model.Properties.Select(p => p.Order));
            Assert.Equal(new int?[] { 3, 4, 5 }, model.Properties.Select(p => p.ListOrder));
            Assert.Equal(new int?[] { 30, null, 20 }, model.Properties.Select(p => p.MaxLengthInList));
            Assert.All(model.Properties, p => Assert.False(p.IsHidden));
            // Giving B a half width makes the model multi-column, and the expected HorizontalSize
            // for B is 6.
            Assert.True(model.IsMultiColumn);
            Assert.Equal(6, model.Properties[1].HorizontalSize);
            Assert.Equal("Bee", model.Properties[1].PropertyDisplayName);
            // The true flag in SetListOrder makes C the default property.
            Assert.True(model.Properties[2].IsDefaultProperty);
        }

        [Fact]
        public void ActionsGoToButtonsOrToTheActionListAndEncodeAsFlags()
        {
            var model = new UIModel();

            model.SetAction("u", false);
            model.SetAction("c", true);
            model.SetAction("print", false);
            model.SetAction("print", true, "Print");
            model.SetAction("update", false);
            model.SetTextPrincipalButton("Save");

            // u and c end up as buttons, in the order they were added.
            Assert.Equal(new[] { "u", "c" }, model.ActionButtons.Select(p => p.ActionKey));
            // The second SetAction for print overrides the first. CanActions is expected to encode
            // the actions as key:flag pairs joined by a bar.
            Assert.Equal("print:1|u:0", model.CanActions);
            Assert.False(model.CanAction("u"));
            // A key that was never set counts as allowed.
            Assert.True(model.CanAction("unknown"));
            Assert.All(model.ActionButtons, p => Assert.Equal("Save", p.Title));
            // SetTextPrincipalButton retitles every button, while the action list keeps the title
            // given with print.
            Assert.Equal("Print", model.Actions[0].Title);
        }

        [Fact]
        public void HidingKeepsIdentifierDataAndFieldSettingsApplyByName()
        {
            var model = ModelOf("Key", "Name", "Amount", "Born", "Kind");
            // Marking Key as the identifier is what keeps its GetData true after hiding.
            model.Properties[0].SystemProperty = SystemProperties.Identifier;

            model.SetVisibleAll(true);
            model.SetHide("Key");
            model.SetHide("Name", true);
            model.SetVisibleAll(false);
            model.SetRequired("Name", "missing");
            model.SetCustomProperty("Name", "mask", "a");
            // Setting the same custom property twice keeps a single entry holding the last value.
            model.SetCustomProperty("Name", "mask", "b");
            model.SetRangeValidation("Amount", 1, 9);
            // With no upper date only from-date is added, written as year-month-day.
            model.SetRangeValidation("Born", new System.DateTime(2000, 1, 2), null);
            // SetNavigation turns Kind into a simple drop-down and records it in ExtraData.
            model.SetNavigation("Kind", new List<SOLLAVO.Core.Common.Entities.NameValue>());

            Assert.All(model.Properties, p => Assert.True(p.IsHidden));
            Assert.Equal(new[] { true, false, false, false, false }, model.Properties.Select(p => p.GetData));
            Assert.True(model.Properties[1].IsRequired);
            Assert.Equal(new[] { "mask=b" }, model.Properties[1].CustomProperties.Select(p => p.Name + "=" + p.Value));
            Assert.Equal(new[] { "from-amount=1", "to-amount=9" }, model.Properties[2].CustomProperties.Select(p => p.Name + "=" + p.Value));
            Assert.Equal(new[] { "from-date=2000-01-02" }, model.Properties[3].CustomProperties.Select(p => p.Name + "=" + p.Value));
            Assert.Equal(NavigationPropertyTypes.SimpleDropDown, model.Properties[4].NavigationPropertyType);
            Assert.Equal("Kind", model.ExtraData.Single().PropertyName);
        }

        [Fact]
        public void EmptyFieldsAndFiltersAreAddedInPlace()
        {
            var model = new UIModel<Item>();

            model.AddEmptyField(HorizontalFieldSizes.H_25_Percent, "gap");
            model.AddColumnForActions();
            model.FilterStartAddQuery("A=1");
            model.FilterStartAddQuery("");
            model.FilterStartAddQuery("B=2");

            // The empty field is an include-type property, and the actions column is added after
            // it.
            Assert.Equal("include", model.Properties[0].TypeName);
            Assert.Equal(new int?[] { 2, 3 }, model.Properties.Select(p => p.Order));
            // Orders 2 and 3 are expected for the two added properties.
            Assert.Same(model.Properties[1], model.PropertyForActions);
            Assert.StartsWith("a", model.Properties[1].PropertyName);
            // Empty queries are skipped, and the others are joined with AND.
            Assert.Equal("A=1 AND B=2", model.FilterStart);
        }

        [Fact]
        public void PropertyDefinitionDerivesItsStateFromItsSettings()
        {
            var display = new UIModel() { ContextType = UIModelContextTypes.DisplayForm };
            var property = new PropertyDefinition(display) { TypeName = "String", IsReadOnly = true };

            // While a partial view is named, TypeName reads Include. Clearing it brings back the
            // original String.
            property.PartialViewName = "Map";
            var included = property.TypeName;
            property.PartialViewName = null;
            property.IsNavigationPropertyMany = true;
            // A ComputedLinq custom property set to true makes the property computed.
            property.CustomProperties.Add(new CustomProperty() { Name = "ComputedLinq", Value = "true" });

            Assert.Equal(UIModelContextTypes.DisplayForm, property.ContextType);
            Assert.Equal("Include", included);
            Assert.Equal("String", property.TypeName);
            Assert.NotNull(property.NavigationPropertyMany);
            Assert.True(property.IsComputed);
            // CanAdd starts false here, and an explicit true then sticks.
            Assert.False(property.CanAdd);
            property.CanAdd = true;
            Assert.True(property.CanAdd);
        }
    }
}
