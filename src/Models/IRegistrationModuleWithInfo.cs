using SOLLAVO.Core.My;

namespace SOLLAVO.Core.Api.Models
{
    /// <summary>
    /// Interface para indicar que una applicación retorna un objeto con la información básica del modulo que se ejecuta  //Informacion general del modulo que se Retorna para metodos cuando se tiene en conocimiento quie modulo ejecuta el codigo
    /// </summary>
    public interface IRegistrationModuleWithInfo
    {

        /// <summary>
        /// Obtiene las definición de aplicación
        /// </summary>
        /// <returns>Contenido de la definición <see cref="BusinessModuleApp"/> </returns>
        BusinessModuleApp GetModuleInfo();
    }
}
