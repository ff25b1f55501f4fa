/*
 * Stores one string, empty at first, which Execute overwrites through the Value property.
 */
namespace ObvaTra.Negocio
{
    public class Dummy
    {
        public string Value {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }
        /// <summary>
        /// Empty rather than null until a caller assigns otherwise.
        /// </summary>
        string value = "";

        public void Execute (string value)
        {
            this.Value = value;
        }
    }
}
