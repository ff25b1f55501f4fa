using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.Estado
    /// </summary>
    [Serializable]
    public sealed class Estado
    {
        /// <summary>
        /// Lookup row for incident states, keyed by ObjectId.
        /// </summary>
        public int ObjectId { get; set; }
        public string Descripcion { get; set; }
    }
}
