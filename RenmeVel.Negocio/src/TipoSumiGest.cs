using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.TipoSumiGest
    /// </summary>
    [Serializable]
    public sealed class TipoSumiGest
    {
        /// <summary>
        /// Lookup row keyed by ObjectId, with Descripcion as its text.
        /// </summary>
        public int ObjectId { get; set; }
        public string Descripcion { get; set; }
    }
}
