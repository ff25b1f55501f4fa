// Sustituto del control comercial Infragistics UltraButton (no se sirve en ningún registro):
// un botón de Windows Forms.
namespace Infragistics.Win.Misc
{
    public class UltraButton : System.Windows.Forms.Button
    {
    }
}
