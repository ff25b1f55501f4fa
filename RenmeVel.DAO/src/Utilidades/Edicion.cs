using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;

namespace RenmeVel.DAO.Utilidades
{
    /// <summary>
    /// Lo que las clases de acceso a datos dejan en orden: el cursor de cada llamada y, cuando una
    /// llamada falla, la edición.
    /// </summary>
    internal static class Edicion
    {
        /// <summary>
        /// Libera el cursor de la llamada, si lo hay, y lo suelta.
        /// </summary>
        internal static void LiberarCursor(ref ICursor pCursor)
        {
            if (pCursor != null && Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);
            pCursor = null;
        }

        /// <summary>
        /// Libera el cursor, deshace la operación de edición en curso y descarta la sesión de edición
        /// si la abrió la propia llamada; una sesión abierta por quien llama sigue abierta.
        /// </summary>
        internal static void Deshacer(IWorkspaceEdit wkspcEdit, bool abroEdicion, ref ICursor pCursor)
        {
            LiberarCursor(ref pCursor);
            if (wkspcEdit == null)
            {
                return;
            }
            if (((IWorkspaceEdit2)wkspcEdit).IsInEditOperation)
            {
                wkspcEdit.AbortEditOperation();
            }
            if (abroEdicion)
            {
                wkspcEdit.StopEditing(false);
            }
        }
    }
}
