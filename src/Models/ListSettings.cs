using System;

namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Paging options for a list screen.
    /// </summary>
    public class ListSettings
    {
        /// <summary>
        /// Defaults allow page selection and show 15 rows per page.
        /// </summary>
        public ListSettings()
        {
            PreventSelectPage = false;
            PageSize = 15;
        }
        
        public bool PreventSelectPage { get; set; }

        /// <summary>
        /// Selecciona un tamaño de pagina diferente a 15
        /// </summary>
        public int? PageSize { get; set; }

    }
}
