using System;
using System.Text;

using System.IO;//metodos y funciones para leer y escribir en un soporte

using System.Reflection; //recupero las rutas

namespace RenmeVel.Log
{
    /// <summary>
    /// Escritura de archivos log en disco
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Constructor de la clase, no se utiliza
        /// </summary>
        private Logger() { }

        //ESCRITURA DE CONEXIÓN Y ERRORES EN DISCO
        public static bool EscribirLog(string strTexto)
        {
            try
            {
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string filename = path + "\\erroresConexion.log";

                // The true flag appends to the file, creating it on first use. Encoding.Default is
                // the machine's ANSI code page, so the file's bytes depend on the Windows locale.
                StreamWriter Escribir = new StreamWriter(filename, true, Encoding.Default); // escribe el archivo
                Escribir.WriteLine(strTexto); //se escribe el parametro que entra en el streambwriter
                Escribir.Close();
                return true;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace. The method therefore never returns
                // false: it either returns true or throws.
                throw;
            }
        }
    }
}
