/*
 * Stores a string that Execute replaces, then reads the Value of a newly built Negocio.Dummy.
 */
using ObvaTra.Negocio;
using System;

namespace ObvaTra.DAO
{
    public class Dummy
    {
        /// <summary>
        /// Starts empty, so Value returns "" rather than null before any set.
        /// </summary>
        private String _value = "";

        public string Value { get => _value; set => _value = value; }

        public void Execute(String value)
        {
            Value = value;
            String _aux = new Negocio.Dummy().Value;
            _aux = _aux ?? "";
        }
    }
}
