/*
 * Checks that Execute on each layer's Dummy stores its argument in Value, and that
 * Logger.EscribirLog appends whole lines to a log beside the assembly.
 */
using System;
using System.IO;
using Xunit;

namespace RenmeVel.Tests
{
    public class ObvaTraLogTests
    {
        [Fact]
        public void ExecuteGuardaElValorEnLasTresCapas()
        {
            ObvaTra.Negocio.Dummy negocio = new ObvaTra.Negocio.Dummy();
            ObvaTra.DAO.Dummy dao = new ObvaTra.DAO.Dummy();
            ObvaTra.Logica.Dummy logica = new ObvaTra.Logica.Dummy();

            negocio.Execute("uno");
            dao.Execute("dos");
            logica.Execute("tres");

            Assert.Equal("uno", negocio.Value);
            Assert.Equal("dos", dao.Value);
            Assert.Equal("tres", logica.Value);
        }

        [Fact]
        public void EscribirLogAñadeLineasJuntoAlEnsamblado()
        {
            // The file keeps lines from earlier runs, so a new GUID marks this run's lines, and
            // the last two lines must be these, in call order.
            string fichero = Path.Combine(Path.GetDirectoryName(typeof(RenmeVel.Log.Logger).Assembly.Location), "erroresConexion.log");
            string marca = Guid.NewGuid().ToString();

            Assert.True(RenmeVel.Log.Logger.EscribirLog("primera " + marca));
            Assert.True(RenmeVel.Log.Logger.EscribirLog("segunda " + marca));

            string[] lineas = File.ReadAllLines(fichero);
            Assert.Equal("primera " + marca, lineas[lineas.Length - 2]);
            Assert.Equal("segunda " + marca, lineas[lineas.Length - 1]);
        }
    }
}
