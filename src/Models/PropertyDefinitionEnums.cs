namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Tipo de navegación hacia información relacionada
    /// </summary>
    public enum NavigationPropertyTypes
    {
        /// <summary>
        /// Cuadro de texto con una navegación en casa de texto para seleccionar el registroo asociado a la relación
        /// </summary>
        LookUp,

        /// <summary>
        /// Cuadro de texto con la funcionalidad de completar característica de las búsquedas
        /// </summary>
        Autocomplete,

        /// <summary>
        /// Lista desplegable
        /// </summary>
        SimpleDropDown,
        /// <summary>
        /// Tags has no description of its own.
        /// </summary>
        Tags
    }

    /// <summary>
    /// Tipo de campos
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Texto
        /// </summary>
        Text,

        /// <summary>
        /// Color
        /// </summary>
        Color,

        /// <summary>
        /// Botón de radio
        /// </summary>
        RadioButton,
        /// <summary>
        /// Members have no explicit numbers, so inserting one in the middle changes the stored
        /// values of the members after it.
        /// </summary>
        Email,
        DomainName,
        Url
    }


    /// <summary>
    /// Tipo de tamaño de cuadro de textos
    /// </summary>
    public enum HorizontalFieldSizes
    {
        /// <summary>
        /// 10%
        /// </summary>
        H_10_Percent = 1,

        /// <summary>
        /// 20%
        /// </summary>
        H_20_Percent = 2,

        /// <summary>
        /// 25%
        /// </summary>
        H_25_Percent = 3,

        /// <summary>
        /// 33%
        /// </summary>
        H_33_Percent = 4,

        /// <summary>
        /// 40%
        /// </summary>
        H_40_Percent = 5,

        /// <summary>
        /// 50%
        /// </summary>
        H_50_Percent = 6,

        /// <summary>
        /// 60%
        /// </summary>
        H_60_Percent = 7,

        /// <summary>
        /// 66%
        /// </summary>
        H_66_Percent = 8,

        /// <summary>
        /// 75%
        /// </summary>
        H_75_Percent = 9,

        /// <summary>
        /// 80%
        /// </summary>
        H_80_Percent = 10,

        /// <summary>
        /// 90%
        /// </summary>
        H_90_Percent = 11,

        /// <summary>
        /// 100%
        /// </summary>
        H_100_Percent = 12
    }




}
