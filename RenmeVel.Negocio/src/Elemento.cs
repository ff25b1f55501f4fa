using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.Elemento
    /// </summary>
    [Serializable]
    public sealed class Elemento
    {
        /// <summary>
        /// IdElem is a double; the same type is used in every class that links to an element.
        /// </summary>
        public double IdElem { get; set; }
        public string NombreCapa { get; set; }
        public string AliasCapa { get; set; }
    }
}
