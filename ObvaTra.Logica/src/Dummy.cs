/*
 * Holds a string set through Value or Execute; Execute also builds the DAO and Negocio Dummy
 * types, reading each Value with null turned into "".
 */
namespace ObvaTra.Logica
{
    public class Dummy
    {
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public void Execute(string value)
        {
            Value = value;
            var daoValue = new ObvaTra.DAO.Dummy().Value;
            daoValue = daoValue ?? "";
            var negocioValue = new ObvaTra.Negocio.Dummy().Value;
            negocioValue = negocioValue ?? "";
        }

        /// <summary>
        /// Starts empty, so Value returns "" rather than null until it is first set.
        /// </summary>
        private string value = "";
    }
}
