/*
 * Serializable data holder pairing an incidence id with a layer name and element id.
 */
using System;

namespace RenmeVel.Negocio
{
    [Serializable]
    public sealed class ElementoIncidencia
    {
        public int ObjectId { get; set; }
        public int IdInci { get; set; }
        public string Capa { get; set; }
        /// <summary>
        /// Typed double, matching Elemento.IdElem.
        /// </summary>
        public double IdElem { get; set; }
    }
}
