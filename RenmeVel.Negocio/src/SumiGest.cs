using System;

namespace RenmeVel.Negocio
{
    /// <summary>
    /// Clase de Negocio que se corresponde con una fila de la tabla comun.SumiGest
    /// </summary>
    [Serializable]
    public sealed class SumiGest
    {
        public int IdSumigest { get; set; }
        public string Tipo { get; set; }
        public string Nombre { get; set; }
        public string Contacto { get; set; }
        public string Telefono { get; set; }
        public string Mail { get; set; }
        public string Observaciones { get; set; }
    }
}
