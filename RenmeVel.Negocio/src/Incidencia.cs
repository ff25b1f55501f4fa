using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.Incidencia
    /// </summary>
    [Serializable]
    public sealed class Incidencia
    {
        public int IdInci { get; set; }
        public string TipoRed { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Both dates are nullable; a null FCierre can mean the incident is still open.
        /// </summary>
        public DateTime? FApertura { get; set; }
        public DateTime? FCierre { get; set; }
        /// <summary>
        /// Estado and TipoRed are kept as strings here, not as the numeric ObjectId of their
        /// tables.
        /// </summary>
        public string Estado { get; set; }
        public string Observaciones { get; set; }
    }
}
