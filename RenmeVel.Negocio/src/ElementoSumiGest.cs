using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.Elemento_SUmiGest
    /// </summary>
    [Serializable]
    public sealed class ElementoSumiGest
    {
        /// <summary>
        /// ObjectId identifies this row, while IdSumigest and Capa with IdElem tie it to other
        /// records.
        /// </summary>
        public int ObjectId { get; set; }
        public int IdSumigest { get; set; }
        public string Capa { get; set; }
        /// <summary>
        /// IdElem is a double, like Elemento.IdElem, so matching an element compares double values.
        /// </summary>
        public double IdElem { get; set; }
    }
}
