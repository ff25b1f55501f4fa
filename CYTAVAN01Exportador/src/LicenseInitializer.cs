/*
 * Checks out an ArcGIS product license and any requested extension licenses for a standalone
 * process, then releases them at the end. InitializeApplication stores the requested extension
 * codes and calls CheckOutLicenses, which starts the first product level reported as available and
 * then checks out the extensions one by one. Any failure is printed to the console and reported as
 * false. ShutdownApplication checks in the extensions recorded in m_initExts, shuts down the
 * IAoInitialize object and sets it to null, so a second call does nothing.
 */
namespace CYTAVAN01Exportador
{
    using System;
    using System.Collections;

    using ESRI.ArcGIS.esriSystem;

    sealed internal class LicenseInitializer
    {
        //ESRI License Initializer generated code.
        private esriLicenseProductCode[] m_productsCode;
        private esriLicenseExtensionCode[] m_pExtensionsCode;
        private esriLicenseProductCode m_initProduct;
        private esriLicenseExtensionCode[] m_initExts;
        /// <summary>
        /// The object is created along with the initializer, so it exists before
        /// InitializeApplication runs.
        /// </summary>
        private IAoInitialize m_AoInitialize = new AoInitializeClass();

        /// <summary>
        /// Initializes the Application
        /// </summary>
        /// <param name="productCodes"></param>
        /// <param name="extensionLics"></param>
        /// <returns></returns>
        public bool InitializeApplication(esriLicenseProductCode[] productCodes, esriLicenseExtensionCode[] extensionLics)
        {
            // Starts as true and only ever changes to false, so both a missing object and a failed
            // checkout lead to a false return.
            bool Init = true;
            if (m_AoInitialize == null)
            {
                System.Console.WriteLine("Imposible inicializar ArcGIS. La aplicación no puede ejecutarse! Comprueba que ArcGIS (Desktop, Engine o Server) está instalado.", "ESRI License Initializer");
                Init = false;
            }

            //Check out the ArcGIS Desktop license
            esriLicenseStatus licenseStatus = esriLicenseStatus.esriLicenseUnavailable;
            m_productsCode = productCodes;
            m_pExtensionsCode = extensionLics;
            // The product codes are stored, but the product level is chosen inside
            // CheckOutLicenses by availability, not from this array.
            licenseStatus = CheckOutLicenses();
            if (licenseStatus != esriLicenseStatus.esriLicenseCheckedOut)
            {
                // Console.WriteLine treats the second argument as a format argument, and the
                // message has no placeholder for it.
                System.Console.WriteLine(LicenseMessage(licenseStatus), "ESRI License Initializer");
                Init = false;
            }

            return Init;
        }

        /// <summary>
        /// Shuts down the application
        /// </summary>
        public void ShutdownApplication()
        {
            // Guards against a second shutdown, since the object is set to null at the end.
            if (m_AoInitialize == null)
            {
                return;
            }

            // Check in the extension license
            if (m_initExts != null)
            {
                // Only extensions that were actually checked out are recorded in m_initExts, so a
                // partly failed checkout still checks in the ones that succeeded.
                foreach (esriLicenseExtensionCode extCode in m_initExts)
                {
                    m_AoInitialize.CheckInExtension(extCode);
                }
            }
            //Check in the ArcGIS Desktop license

            m_AoInitialize.Shutdown();
            // Dropping the reference is what makes later calls return at the null check above.
            m_AoInitialize = null;
            
        }

        /// <summary>
        /// Check out ArcGIS Desktop license 
        /// </summary>
        /// <returns>esriLicenseStatus</returns>
        private esriLicenseStatus CheckOutLicenses()
        {
            // Stays NotInitialized if none of the three product levels is available.
            esriLicenseStatus licenseStatus = esriLicenseStatus.esriLicenseNotInitialized;
            //Check out the first available license.
            if (m_AoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeAdvanced) == esriLicenseStatus.esriLicenseAvailable)
            {
                // Only the highest available level is tried. If Advanced is reported as available
                // but Initialize fails, Standard and Basic are not attempted.
                licenseStatus = m_AoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeAdvanced);
                if (licenseStatus == esriLicenseStatus.esriLicenseCheckedOut)
                {
                    m_initProduct = esriLicenseProductCode.esriLicenseProductCodeAdvanced;
                }
            }
            else if (m_AoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeStandard) == esriLicenseStatus.esriLicenseAvailable)
            {
                licenseStatus = m_AoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeStandard);
                if (licenseStatus == esriLicenseStatus.esriLicenseCheckedOut)
                {
                    m_initProduct = esriLicenseProductCode.esriLicenseProductCodeStandard;
                }
            }
            else if (m_AoInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeBasic) == esriLicenseStatus.esriLicenseAvailable)
            {
                licenseStatus = m_AoInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeBasic);
                if (licenseStatus == esriLicenseStatus.esriLicenseCheckedOut)
                {
                    m_initProduct = esriLicenseProductCode.esriLicenseProductCodeBasic;
                }
            }

            //Check out extension licenses.
            if (m_pExtensionsCode != null && licenseStatus == esriLicenseStatus.esriLicenseCheckedOut)
            {
                // Extensions are attempted only after a product checkout succeeded, because
                // availability is queried against the chosen product in m_initProduct.
                ArrayList extLicenses = new ArrayList(m_pExtensionsCode.Length);
                foreach (esriLicenseExtensionCode extCode in m_pExtensionsCode)
                {
                    licenseStatus = m_AoInitialize.IsExtensionCodeAvailable(m_initProduct, extCode);
                    if (licenseStatus != esriLicenseStatus.esriLicenseAvailable)
                    {
                        // Stops at the first unavailable extension. The returned status is then
                        // that availability result, so InitializeApplication reports failure while
                        // the product and earlier extensions stay checked out.
                        break;
                    }

                    licenseStatus = m_AoInitialize.CheckOutExtension(extCode);
                    // AlreadyInitialized is accepted here as a successful checkout of that
                    // extension.
                    if (licenseStatus != esriLicenseStatus.esriLicenseCheckedOut && licenseStatus != esriLicenseStatus.esriLicenseAlreadyInitialized)
                    {
                        break;
                    }
                    extLicenses.Add(extCode);
                }
                // An empty list leaves m_initExts null, which ShutdownApplication skips.
                if (extLicenses.Count > 0)
                {
                    m_initExts = new esriLicenseExtensionCode[extLicenses.Count];
                    m_initExts = (esriLicenseExtensionCode[])extLicenses.ToArray(typeof(esriLicenseExtensionCode));
                }
            }
            // The result is whatever the last call produced: the product status, or the status of
            // the last extension call.
            return licenseStatus;
        }

        /// <summary>
        /// Gets message to return in case of the inability to obtain a license
        /// </summary>
        /// <param name="licenseStatus">esriLicenseStatus</param>
        /// <returns>string</returns>
        private string LicenseMessage(esriLicenseStatus licenseStatus)
        {
            // Statuses not listed below, such as NotInitialized when no product is available, give
            // an empty message.
            string licenseMessage = "";
            if (licenseStatus == esriLicenseStatus.esriLicenseNotLicensed)
            {
                licenseMessage = "¡No se dispone de licencia!";
            }
            else if (licenseStatus == esriLicenseStatus.esriLicenseUnavailable)
            {
                licenseMessage = "¡No hay licencias disponibles!";
            }
            else if (licenseStatus == esriLicenseStatus.esriLicenseFailure)
            {
                licenseMessage = "¡Error inesperado de licencia! Por favor, consulte con su administrador.";
            }
            else if (licenseStatus == esriLicenseStatus.esriLicenseAlreadyInitialized)
            {
                licenseMessage = "La licencia ha sido inicializada. Por favor, verifique su implementación.";
            }
            return licenseMessage;
        }
    }
}
