using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.Expediente
    /// </summary>
    [Serializable]
    public sealed class Expediente
    {
        public string CodExp { get; set; }
        /// <summary>
        /// Fecha is nullable, so a case file may have no date; readers must check HasValue.
        /// </summary>
        public DateTime? Fecha { get; set; }
        /// <summary>
        /// Proveedor is held as plain text, not as a numeric key.
        /// </summary>
        public string Proveedor { get; set; }
        public string Titulo { get; set; }
        public string Descripcion { get; set; }
    }
}
