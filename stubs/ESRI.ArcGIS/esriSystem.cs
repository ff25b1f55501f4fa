// Sustituto de ArcGIS (ESRI.ArcGIS.esriSystem): solo lo que usa el código. El servidor de licencias
// siempre rechaza: ningún producto ni extensión está disponible ni inicializado.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriProductCode { esriProductCodeBasic = 40, esriProductCodeStandard = 50, esriProductCodeAdvanced = 60 }
    public enum esriLicenseProductCode { esriLicenseProductCodeBasic = 40, esriLicenseProductCodeStandard = 50, esriLicenseProductCodeAdvanced = 60 }
    public enum esriLicenseExtensionCode { esriLicenseExtensionCodeDataInteroperability = 45 }
    public enum esriLicenseStatus
    {
        esriLicenseAvailable = 10, esriLicenseNotLicensed = 20, esriLicenseUnavailable = 30, esriLicenseFailure = 40,
        esriLicenseAlreadyInitialized = 50, esriLicenseNotInitialized = 60, esriLicenseCheckedOut = 70, esriLicenseCheckedIn = 80
    }
    public enum esriExtensionState { esriESEnabled = 1, esriESDisabled = 2, esriESUnavailable = 4 }
    public enum esriUnits { esriUnknownUnits = 0, esriMeters = 9 }

    public interface IUID
    {
        object Value { get; set; }
    }

    public class UID : IUID
    {
        public object Value { get; set; }
    }

    public class UIDClass : UID
    {
    }

    public interface IName
    {
    }

    public interface IPropertySet
    {
    }

    /// <summary>
    /// Propiedades de conexión de un espacio de trabajo en ficheros: su ruta.
    /// </summary>
    internal class Propiedades : IPropertySet
    {
        internal readonly string Ruta;

        internal Propiedades(string ruta)
        {
            Ruta = ruta;
        }
    }

    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
    }

    public class ArrayClass : IArray
    {
        protected readonly List<object> elementos = new List<object>();

        public int Count { get { return elementos.Count; } }

        public object get_Element(int index)
        {
            return elementos[index];
        }

        public void Add(object unk)
        {
            elementos.Add(unk);
        }
    }

    public interface ITrackCancel
    {
        bool Continue();
        void Cancel();
    }

    /// <summary>
    /// Seguimiento de cancelación: Continue es falso una vez llamado Cancel.
    /// </summary>
    public class TrackCancelClass : ITrackCancel
    {
        private bool cancelado;

        public bool Continue()
        {
            return !cancelado;
        }

        public void Cancel()
        {
            cancelado = true;
        }
    }

    public interface IAoInitialize
    {
        esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode);
        esriLicenseStatus Initialize(esriLicenseProductCode productCode);
        esriLicenseProductCode InitializedProduct();
        esriLicenseStatus IsExtensionCodeAvailable(esriLicenseProductCode productCode, esriLicenseExtensionCode extensionCode);
        esriLicenseStatus CheckOutExtension(esriLicenseExtensionCode extensionCode);
        esriLicenseStatus CheckInExtension(esriLicenseExtensionCode extensionCode);
        void Shutdown();
    }

    public interface ILicenseInformation
    {
        string GetLicenseProductName(esriLicenseProductCode productCode);
    }

    /// <summary>
    /// Servidor de licencias: aquí no hay ninguno, así que siempre rechaza.
    /// </summary>
    public class AoInitialize : IAoInitialize, ILicenseInformation
    {
        /// <summary>
        /// Every availability, initialization and checkout query here answers
        /// esriLicenseNotLicensed, whatever product or extension code is passed. ArcObjects instead
        /// reports the licences actually available, so in this stub every licence check fails.
        /// </summary>
        public esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }

        public esriLicenseStatus Initialize(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }

        /// <summary>
        /// 0 matches none of the named product codes, so a caller that compares the result with
        /// Basic, Standard or Advanced never finds a match.
        /// </summary>
        public esriLicenseProductCode InitializedProduct()
        {
            // Ningún producto inicializado.
            return 0;
        }

        public esriLicenseStatus IsExtensionCodeAvailable(esriLicenseProductCode productCode, esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }

        public esriLicenseStatus CheckOutExtension(esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseNotLicensed;
        }

        public esriLicenseStatus CheckInExtension(esriLicenseExtensionCode extensionCode)
        {
            return esriLicenseStatus.esriLicenseNotInitialized;
        }

        /// <summary>
        /// The body is empty. In ArcObjects, Shutdown ends the licence initialization; here no
        /// licence was ever taken, so nothing is released.
        /// </summary>
        public void Shutdown()
        {
        }

        public string GetLicenseProductName(esriLicenseProductCode productCode)
        {
            // Sin producto inicializado no hay nombre.
            return "";
        }
    }

    public class AoInitializeClass : AoInitialize
    {
    }
}
