/*
 * Describes one property for the UI and API layers: its field type, display, file, navigation,
 * localization and permission settings, most of them plain auto-properties. Newtonsoft attributes
 * decide which settings reach JSON: many are marked JsonIgnore and stay on the server, while
 * SystemProperty is written as its enum name. A few setters keep linked state in step. IsReadOnly
 * can copy the display-form context from the attached UIModel, PartialViewName swaps TypeName to
 * and from "Include", and IsNavigationPropertyMany creates a fresh NavigationPropertyMany. CanAdd
 * and CanGoToCatalog ask a lazily created Permission using BusinessObjectKey, ModuleKey and
 * ContextRequest, so set those before reading either flag.
 */
using SOLLAVO.Core.Globals.Security;
using SOLLAVO.Core.My;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Lets the type pass through serializers that require this attribute; JSON output is
    /// controlled separately by the Newtonsoft attributes on each member.
    /// </summary>
    [Serializable]
    public class PropertyDefinition
    {
        public bool SkipSecurity { get; set; }
        
        /// <summary>
        /// Facilita la interpretacion por parte del cliente de los PropertyDefinitions
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Runtime value of the property; JsonIgnore keeps Newtonsoft from writing it with the
        /// definition.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object Value { get; set; }

        public FieldType FieldType { get; set; }
        public bool? IsRequired { get; set; }
        public bool PreventNavigation { get; set; }

        public string PlaceHolder { get; set; }

        [Newtonsoft.Json.JsonIgnore()]
        public bool PreventPropagateUseMode { get; set; }


        [Newtonsoft.Json.JsonIgnore()]
        public bool PropagateUseMode { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string RegularExpression { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public UIModel UIModel { get; set; }

        /// <summary>
        /// True only when CustomProperties holds an entry named exactly "ComputedLinq" whose value
        /// is exactly "true". String == is ordinal and case-sensitive, so "True" does not count. It
        /// relies on CustomProperties being non-null, which both constructors ensure. It has no
        /// setter but carries no JsonIgnore, so its result is still written to JSON.
        /// </summary>
        public bool IsComputed
        {
            get
            {
                var compProd = CustomProperties.FirstOrDefault(p => p.Name == "ComputedLinq" && p.Value == "true");
                if (compProd != null)
                {
                    return true;
                }


                else
                    return false;
            }
        }


        /// <summary>
        /// Chains to the parameterless constructor first, so CustomProperties is created, then
        /// attaches the model that the IsReadOnly setter consults.
        /// </summary>
        public PropertyDefinition(UIModel uiModel) : this()
        {
            UIModel = uiModel;
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool ForcePopUp { get; set; }
        /// <summary>
        /// Replaced by a new instance whenever IsNavigationPropertyMany is set to true.
        /// </summary>
        public NavigationPropertyMany NavigationPropertyMany { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string StartGroupTitle { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public bool EndGroup { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool HideHelp { get; set; }

        public int? HorizontalSize { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public UIModelContextTypes? ContextType { get; set; }

        public string Mask { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public NavigationPropertyTypes NavigationPropertyType { get; set; }

        /// <summary>
        /// Indica si se deben realizar las autoasignaciones en caso de nuevos registros
        /// </summary>
        public bool GetData { get; set; }


        /// <summary>
        /// Written to JSON as the enum member name instead of its number; a null value is written
        /// as null.
        /// </summary>
        [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SystemProperties? SystemProperty { get; set; }

        public bool IsMultiline { get; set; }

        public int? ListOrder { get; set; }
        public int? Order { get; set; }

        public bool RemoveLayout { get; set; }

        public string FileDataField { get; set; }

        public string FileTypeField { get; set; }

        public string FileNameField { get; set; }
        /// <summary> Permite configurar el ilfoid de la propithis.,aun es string debido a que es un Guid</summary>
        public string FileIdField { get; set; }

        public string FileSizeField
        {
            get; set;
        }
        public bool IsButtonFooter
        {
            get; set;
        }
        [Newtonsoft.Json.JsonIgnore]
        /// <summary>
        /// Indica el tamaño que se mostrara para una imagen
        /// </summary>
        public ImageSize ImageSize { get; set; }

        /// <summary>
        /// Solo para imagenes indica si se debe cerrar el formulario de esta
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CloseFormAfterThis { get; set; }




        /// <summary>
        /// Indica que es una imagen o un archivo
        /// </summary>
        public bool IsImage { get; set; }
        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            // Setting true while the attached UIModel is in DisplayForm context also sets this
            // property's ContextType to DisplayForm. Setting false leaves ContextType unchanged.
            // UIModel must be assigned before this setter runs, or no context is copied, so use
            // the UIModel constructor or set UIModel first.
            set
            {
                _IsReadOnly = value;
                if (value && UIModel != null && UIModel.ContextType == UIModelContextTypes.DisplayForm)
                {
                    ContextType = UIModelContextTypes.DisplayForm;
                }
            }
        }
        public string PropertyNavigationKey { get; set; }
        public string PropertyNavigationText { get; set; }
        /// <summary>
        /// Holds the TypeName that was in force before PartialViewName switched it to "Include", so
        /// that clearing the partial can restore it.
        /// </summary>
        private string _TypeNameBack;
        /// <summary>
        /// Backing field for PartialViewName, whose setter rewrites TypeName. A non-null name saves
        /// the current TypeName, unless it is already "Include", and sets TypeName to "Include";
        /// null restores the saved value. Example: with TypeName "String", setting the partial to
        /// "Foo" gives TypeName "Include" and saves "String"; setting it back to null gives
        /// "String" again. If TypeName was already "Include" before any partial was set, clearing
        /// the partial restores whatever was saved earlier, possibly null.
        /// </summary>
        private string _PartialViewName;

        /// <summary>
        /// Permite asignar el nombre de un partial que se debe empaquetar con el mensaje que se retorna con este definition indicado en UIPropertyPartialSetName
        /// </summary>
        public string PartialViewName { get { return _PartialViewName; } set { _PartialViewName = value; if (_PartialViewName != null) { if (TypeName != "Include") _TypeNameBack = TypeName; TypeName = "Include"; } else TypeName = _TypeNameBack; } }
        private bool _PreventPopup;

        /// <summary>
        /// Múltiples propiedades pueden contener información del OID, Esto asegura que solo una tenga permitido navegar a otra ventana
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool PreventPopUp { get { return _PreventPopup; } set { _PreventPopup = value; } }

        public bool IsDefaultProperty { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string GetMethodName { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string GetMethodParameters { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string GetMethodDisplayText { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string GetMethodDisplayValue { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsLocalizableDataField { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsLocalizableField { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string LocalizableField { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string LocalizableLang { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> ClientFieldsForQueries { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> ClientQueries { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string UrlJsParamsPart { get; set; }

        public string UseMode { get; set; }

        private string _Link;

        /// <summary>
        /// Indica si se debe renderizar un hipervinculo en la celda
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Link { get { return _Link; } set { _Link = value; } }


        public bool Sum { get; set; }

        /// <summary>
        /// Creates an empty CustomProperties list so IsComputed can query it without a null check;
        /// the UIModel constructor chains here.
        /// </summary>
        public PropertyDefinition()
        {
            CustomProperties = new List<CustomProperty>();
        }

        [Newtonsoft.Json.JsonIgnore]
        /// <summary>
        /// Largo
        /// </summary>
        public int? MaxLength { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        /// <summary>
        /// Largo en las listas
        /// </summary>
        public int? MaxLengthInList { get; set; }

        public bool Nullable { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool ChildsInDetails { get; set; }

        public string ModuleKey { get; set; }
        public string BusinessObjectKey { get; set; }
        public string BusinessObjectSet { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<CustomProperty> CustomProperties { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string PathName { get; set; }
        public string SortBy { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string ModelPartialType { get; set; }

        public string PropertyName { get; set; }

        public string PropertyDisplayName { get; set; }

        /// <summary>
        /// Recomputed on every read, not cached. It asks Permission whether the "r" code is allowed
        /// for BusinessObjectKey in ModuleKey under ContextRequest.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CanGoToCatalog
        {
            get
            {
                // Creates the shared Permission on first use; CanAdd reuses the same instance.
                if (permission == null)
                { permission = new Permission(); }

                return permission.IsAllowed("r", BusinessObjectKey, ModuleKey, ContextRequest);
            }
        }

        public ContextRequest ContextRequest { get; set; }


        /// <summary>
        /// Defaults to true, so a new definition is hidden until IsHidden is set to false.
        /// </summary>
        private bool _IsHidden = true;
        public bool IsHidden
        {
            get { return _IsHidden; }
            set { _IsHidden = value; }
        }
        /// <summary>
        /// Created lazily and shared by CanGoToCatalog and CanAdd; nothing else in this type
        /// assigns it.
        /// </summary>
        Permission permission;
        /// <summary>
        /// Null means no explicit value, so CanAdd falls back to the permission check.
        /// </summary>
        private bool? _CanAdd;

        [Newtonsoft.Json.JsonIgnore]
        public bool CanAdd
        {
            // An explicit assignment wins over the permission check. While the flag is unset, each
            // read asks Permission again for the "c" code with BusinessObjectKey, ModuleKey and
            // ContextRequest. Once assigned, the flag cannot be reset to null through this
            // property.
            get
            {
                if (_CanAdd == null)
                {
                    if (permission == null)
                    { permission = new Permission(); }

                    return permission.IsAllowed("c", BusinessObjectKey, ModuleKey, ContextRequest);
                }
                else
                {
                    return _CanAdd.Value;
                }
            }
            set { _CanAdd = value; }
        }
        public bool IsForeignKey { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// Funcion que permite agregar popcontrol al listado. ej=> OpenCVView
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object AditionalViewData { get; set; }
        public bool IsUpdatedDate { get; set; }
        public bool IsUpdatedUser { get; set; }
        public string TypeName { get; set; }
        public Type Type { get; set; }
        public bool IsNavigationProperty { get; set; }
        public string FiltrablePropertyPathName { get; set; }

        private bool _IsNavigationPropertyMany;
        /// <summary>
        /// Setting true always replaces NavigationPropertyMany with a new instance whose switches
        /// are false, discarding earlier settings even if the flag was already true. Setting false
        /// keeps the existing object.
        /// </summary>
        public bool IsNavigationPropertyMany { get { return _IsNavigationPropertyMany; } set { _IsNavigationPropertyMany = value; if (value) { NavigationPropertyMany = new NavigationPropertyMany(); } } }

        



    }
}
