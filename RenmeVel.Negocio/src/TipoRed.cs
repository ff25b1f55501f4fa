using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.TipoRed
    /// </summary>
    [Serializable]
    public sealed class TipoRed
    {
        /// <summary>
        /// Lookup row: ObjectId is the key and Descripcion the text shown.
        /// </summary>
        public int ObjectId { get; set; }
        public string Descripcion { get; set; }
    }
}
