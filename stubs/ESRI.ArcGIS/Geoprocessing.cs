// Sustituto de ArcGIS (ESRI.ArcGIS.Geoprocessing): parámetros, valores, tipos de datos, dominios,
// nombres de función, mensajes y utilidades de geoproceso; solo lo que usa el código y el anfitrión
// que lo hace de ArcGIS en los ejemplos. No hay sesión de mapa: CanAddToMap es falso.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// Imitates the ArcGIS geoprocessing types that a custom tool uses. Parameters hold a data type
    /// and a value backed by its path text. Data types turn that text into values: a composite type
    /// takes the first member that accepts the text, and a multivalue type splits it on ';'.
    /// Messages are collected in a list. The utility class opens workspaces, datasets and feature
    /// classes through Espacio from that same path text.
    /// </summary>
    public enum esriGPParameterDirection { esriGPParameterDirectionInput = 0, esriGPParameterDirectionOutput = 1 }
    public enum esriGPParameterType { esriGPParameterTypeRequired = 0, esriGPParameterTypeOptional = 1, esriGPParameterTypeDerived = 2 }
    public enum esriGPMessageType { esriGPMessageTypeInformative = 0, esriGPMessageTypeWarning = 50, esriGPMessageTypeError = 100, esriGPMessageTypeAbort = 101 }

    public interface IGPEnvironmentManager { }
    public interface IEnumGPEnvironment { }

    public interface IGPFunction
    {
        string Name { get; }
        string DisplayName { get; }
        IName FullName { get; }
        IArray ParameterInfo { get; }
        UID DialogCLSID { get; }
        string HelpFile { get; }
        int HelpContext { get; }
        string MetadataFile { get; }
        object GetRenderer(IGPParameter pParam);
        bool IsLicensed();
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr);
        void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages messages);
        void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message);
    }

    public interface IGPFunctionFactory
    {
        string Name { get; }
        string Alias { get; }
        UID CLSID { get; }
        IGPFunction GetFunction(string Name);
        IGPName GetFunctionName(string Name);
        IEnumGPName GetFunctionNames();
        IEnumGPEnvironment GetFunctionEnvironments();
    }

    public interface IGPFunctionName
    {
        esriProductCode MinimumProduct { get; set; }
    }

    public class GPFunctionNameClass : IGPFunctionName, IGPName, IName
    {
        public esriProductCode MinimumProduct { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public IGPFunctionFactory Factory { get; set; }
    }

    public interface IGPMessage
    {
        esriGPMessageType Type { get; }
        string Description { get; }
    }

    public interface IGPMessages
    {
        int Count { get; }
        IGPMessage GetMessage(int index);
        void AddMessage(string message);
        void AddWarning(string message);
        void AddError(int errorCode, string message);
        void AddAbort(string message);
    }

    public class GPMessagesClass : IGPMessages
    {
        private class Mensaje : IGPMessage
        {
            public esriGPMessageType Type { get; set; }
            public string Description { get; set; }
        }

        private readonly List<IGPMessage> mensajes = new List<IGPMessage>();

        public int Count { get { return mensajes.Count; } }

        public IGPMessage GetMessage(int index)
        {
            return mensajes[index];
        }

        private void Añadir(esriGPMessageType tipo, string texto)
        {
            mensajes.Add(new Mensaje { Type = tipo, Description = texto });
        }

        public void AddMessage(string message) { Añadir(esriGPMessageType.esriGPMessageTypeInformative, message); }
        public void AddWarning(string message) { Añadir(esriGPMessageType.esriGPMessageTypeWarning, message); }
        /// <summary>
        /// The error code is dropped in this stub, while ArcGIS keeps it on the message as its
        /// ErrorCode.
        /// </summary>
        public void AddError(int errorCode, string message) { Añadir(esriGPMessageType.esriGPMessageTypeError, message); }
        public void AddAbort(string message) { Añadir(esriGPMessageType.esriGPMessageTypeAbort, message); }
    }

    public interface IGPValue
    {
        string GetAsText();
        void SetAsText(string text);
    }

    /// <summary>Una variable de modelo; en este sustituto no se crea ninguna.</summary>
    public interface IGPVariable
    {
    }

    public interface IGPMultiValue : IGPValue
    {
        int Count { get; }
        IGPValue get_Value(int index);
    }

    /// <summary>Un valor hecho de su texto (ruta de capa, fichero o espacio de trabajo).</summary>
    public class ValorGP : IGPValue
    {
        protected string texto;

        internal ValorGP(string texto)
        {
            this.texto = texto;
        }

        public string GetAsText() { return texto; }
        public void SetAsText(string text) { texto = text; }
    }

    public class DEFeatureClassClass : ValorGP
    {
        public DEFeatureClassClass() : base("") { }
    }

    internal class ValorMultiple : ValorGP, IGPMultiValue
    {
        private readonly List<IGPValue> valores;

        internal ValorMultiple(string texto, IEnumerable<IGPValue> valores) : base(texto)
        {
            this.valores = valores.ToList();
        }

        public int Count { get { return valores.Count; } }
        public IGPValue get_Value(int index) { return valores[index]; }
    }

    internal class ValorEspacio : ValorGP, IDEWorkspace
    {
        internal ValorEspacio(string texto) : base(texto) { }

        public esriWorkspaceType WorkspaceType
        {
            get { return Espacio.DeRuta(texto).Type; }
        }

        public string WorkspaceFactoryProgID
        {
            get
            {
                switch (WorkspaceType)
                {
                    case esriWorkspaceType.esriLocalDatabaseWorkspace: return "esriDataSourcesGDB.FileGDBWorkspaceFactory.1";
                    case esriWorkspaceType.esriRemoteDatabaseWorkspace: return "esriDataSourcesGDB.SdeWorkspaceFactory.1";
                    default: return "esriDataSourcesFile.ShapefileWorkspaceFactory.1";
                }
            }
        }

        public IPropertySet ConnectionProperties
        {
            get { return new Propiedades(texto); }
        }
    }

    public interface IGPDataType
    {
        string Name { get; }
        /// <summary>El valor de este tipo para ese texto, o null si el texto no es de este tipo.</summary>
        IGPValue CreateValue(string text);
    }

    public interface IGPCompositeDataType : IGPDataType
    {
        void AddDataType(IGPDataType dataType);
    }

    public interface IGPMultiValueType : IGPDataType
    {
        IGPDataType MemberDataType { get; set; }
    }

    public interface IDEFileType : IGPDataType { }

    public class GPFeatureLayerTypeClass : IGPDataType
    {
        public string Name { get { return "GPFeatureLayer"; } }
        public IGPValue CreateValue(string text) { return new ValorGP(text); }
    }

    public class DEFileTypeClass : IDEFileType
    {
        public string Name { get { return "DEFile"; } }
        public IGPValue CreateValue(string text) { return new ValorGP(text); }
    }

    /// <summary>Carpeta, geodatabase o conexión .sde; no un conjunto de datos dentro de una geodatabase.</summary>
    public class DEWorkspaceTypeClass : IGPDataType
    {
        public string Name { get { return "DEWorkspace"; } }

        public IGPValue CreateValue(string text)
        {
            return Espacio.EsConjunto(text) ? null : new ValorEspacio(text);
        }
    }

    /// <summary>Un conjunto de datos dentro de una geodatabase.</summary>
    public class DEFeatureDatasetTypeClass : IGPDataType
    {
        public string Name { get { return "DEFeatureDataset"; } }

        public IGPValue CreateValue(string text)
        {
            return Espacio.EsGdb(Path.GetDirectoryName(text) ?? "") ? new ValorGP(text) : null;
        }
    }

    public class GPCompositeDataTypeClass : IGPCompositeDataType
    {
        private readonly List<IGPDataType> tipos = new List<IGPDataType>();

        public string Name { get { return string.Join("|", tipos.Select(t => t.Name)); } }

        public void AddDataType(IGPDataType dataType)
        {
            tipos.Add(dataType);
        }

        public IGPValue CreateValue(string text)
        {
            return tipos.Select(t => t.CreateValue(text)).FirstOrDefault(v => v != null);
        }
    }

    /// <summary>Varios valores del tipo miembro, separados por ';' en el texto.</summary>
    public class GPMultiValueTypeClass : IGPMultiValueType
    {
        public IGPDataType MemberDataType { get; set; }

        public string Name { get { return "GPMultiValue:" + MemberDataType.Name; } }

        public IGPValue CreateValue(string text)
        {
            return new ValorMultiple(text, text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => MemberDataType.CreateValue(t.Trim())));
        }
    }

    public interface IGPDomain { }

    public interface IGPFileDomain : IGPDomain
    {
        void AddType(string type);
        IEnumerable<string> FileTypes { get; }
    }

    public class GPFileDomainClass : IGPFileDomain
    {
        private readonly List<string> tipos = new List<string>();

        public void AddType(string type) { tipos.Add(type); }
        public IEnumerable<string> FileTypes { get { return tipos; } }
    }

    public interface IGPSchema
    {
        bool CloneDependency { get; set; }
    }

    public interface IGPFeatureSchema : IGPSchema { }

    public class GPFeatureSchemaClass : IGPFeatureSchema
    {
        public bool CloneDependency { get; set; }
    }

    public interface IGPParameter
    {
        string Name { get; }
        string DisplayName { get; }
        IGPDataType DataType { get; }
        IGPValue Value { get; }
        esriGPParameterDirection Direction { get; }
        esriGPParameterType ParameterType { get; }
        IGPDomain Domain { get; }
        bool Enabled { get; }
        IGPSchema Schema { get; }
        IArray Dependencies { get; }
    }

    public interface IGPParameterEdit3 : IGPParameter
    {
        new string Name { get; set; }
        new string DisplayName { get; set; }
        new IGPDataType DataType { get; set; }
        new IGPValue Value { get; set; }
        new esriGPParameterDirection Direction { get; set; }
        new esriGPParameterType ParameterType { get; set; }
        new IGPDomain Domain { get; set; }
        new bool Enabled { get; set; }
        new IGPSchema Schema { get; set; }
        void AddDependency(string dependency);
    }

    public class GPParameterClass : IGPParameterEdit3
    {
        private readonly ArrayClass dependencias = new ArrayClass();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public IGPDataType DataType { get; set; }
        public IGPValue Value { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParameterType { get; set; }
        public IGPDomain Domain { get; set; }
        public bool Enabled { get; set; }
        public IGPSchema Schema { get; set; }
        public IArray Dependencies { get { return dependencias; } }

        public void AddDependency(string dependency)
        {
            dependencias.Add(dependency);
        }
    }

    public interface IGPUtilities
    {
        IGPValue UnpackGPValue(object value);
        void DecodeFeatureLayer(IGPValue inputValue, out IFeatureClass featureClass, out IQueryFilter queryFilter);
        bool CanAddToMap();
        IEnumLayer GetMapLayers();
        ILayer DecodeLayer(IGPValue value);
        IGPMessages InternalValidate(IArray paramInfo, IArray paramValues, bool updateValues, bool allowUnpackedValues, IGPEnvironmentManager envMgr);
        IDataset OpenDataset(IGPValue value);
        IFeatureClass OpenFeatureClassFromString(string catalogPath);
    }

    public class GPUtilitiesClass : IGPUtilities
    {
        public IGPValue UnpackGPValue(object value)
        {
            // This stub only casts the argument, so a parameter object passed here fails the cast,
            // whereas ArcGIS unpacks a parameter or variable to its value.
            return (IGPValue)value;
        }

        /// <summary>La clase de entidades de la ruta del valor, o null si no hay ninguna.</summary>
        public void DecodeFeatureLayer(IGPValue inputValue, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            // The filter is always null in this stub, so a layer's definition query is not handed
            // back as it is in ArcGIS.
            queryFilter = null;
            try
            {
                featureClass = Espacio.AbrirClase(inputValue.GetAsText());
            }
            catch (COMException)
            {
                featureClass = null;
            }
        }

        /// <summary>No hay ninguna sesión de mapa a la que añadir capas.</summary>
        public bool CanAddToMap()
        {
            return false;
        }

        public IEnumLayer GetMapLayers()
        {
            throw new NotSupportedException("No hay sesión de mapa");
        }

        public ILayer DecodeLayer(IGPValue value)
        {
            throw new NotSupportedException("No hay sesión de mapa");
        }

        /// <summary>Un error por cada parámetro obligatorio sin valor.</summary>
        public IGPMessages InternalValidate(IArray paramInfo, IArray paramValues, bool updateValues, bool allowUnpackedValues, IGPEnvironmentManager envMgr)
        {
            IGPMessages mensajes = new GPMessagesClass();
            // Only required values that are empty are reported, and paramInfo, updateValues,
            // allowUnpackedValues and envMgr are ignored, whereas ArcGIS also checks each value
            // against its data type.
            for (int i = 0; i < paramValues.Count; i++)
            {
                IGPParameter parametro = (IGPParameter)paramValues.get_Element(i);
                if (parametro.ParameterType == esriGPParameterType.esriGPParameterTypeRequired && (parametro.Value == null || parametro.Value.GetAsText() == ""))
                {
                    mensajes.AddError(0, parametro.DisplayName + ": el valor es obligatorio.");
                }
            }
            return mensajes;
        }

        /// <summary>El conjunto de datos de una geodatabase, o el espacio de trabajo, de la ruta del valor.</summary>
        public IDataset OpenDataset(IGPValue value)
        {
            string ruta = value.GetAsText().TrimEnd('/', '\\');
            if (Espacio.EsConjunto(ruta))
            {
                return new ConjuntoDatos(Path.GetFileName(ruta), Espacio.DeRuta(Path.GetDirectoryName(ruta)));
            }
            return Espacio.DeRuta(ruta);
        }

        public IFeatureClass OpenFeatureClassFromString(string catalogPath)
        {
            return Espacio.AbrirClase(catalogPath);
        }
    }
}
