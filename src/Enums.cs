namespace SOLLAVO.Core.Api
{
    /// <summary>
    /// Tipo de formulario
    /// </summary>
    public enum UIModelContextTypes
    {
        /// <summary>
        /// Lista form
        /// </summary>
        ListForm = 0,

        /// <summary>
        /// Formulario de visualización
        /// </summary>
        DisplayForm = 1, 

        /// <summary>
        /// Formulario de edición
        /// </summary>
        EditForm = 2,

        /// <summary>
        /// Formulario de relación
        /// </summary>
        Items = 3, 

        /// <summary>
        /// Formulario generico
        /// </summary>
        GenericForm = 4, 

        /// <summary>
        /// Formulario para campos de filtro
        /// </summary>
        FilterFields = 5 ,

        /// <summary>
        /// Formulario para descargas
        /// </summary>
        ExportDownload = 6,

        /// <summary>
        /// Formulario de vista
        /// </summary>
        View = 7

    }



    /// <summary>
    /// A type with the same name exists in Models; callers must choose a namespace.
    /// </summary>
    public enum FilterUITypes
    {
        DropDownList,
        AutoComplete

    }

    /// <summary>
    /// Dirección del orden
    /// </summary>
    public enum UIModelSortDirection
    {
        /// <summary>
        /// Ordenar ascendente
        /// </summary>
        ASC,

        /// <summary>
        /// Ordenar descendente
        /// </summary>
        DESC
    }

    /// <summary>
    /// Tipo de acción de inicio en la consulta
    /// </summary>
    public enum ActionButtonsType
    {
        /// <summary>
        /// Esta dentro del cuerpo de La tabla
        /// </summary>
        OnFootList,

        /// <summary>
        /// Cada fila tiene acciones
        /// </summary>
        ByEachRow
    }

    /// <summary>
    /// Tipo de datos especiales
    /// </summary>
    public enum ExtraDataTypes
    {
        /// <summary>
        /// Lista de selección
        /// </summary>
        SelectList,

        /// <summary>
        /// Modelo de tipo lista
        /// </summary>
        ModelList
    }


}
