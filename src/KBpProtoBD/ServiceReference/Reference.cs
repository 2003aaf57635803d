using System;
using System.Runtime.Serialization.Formatters;
using System.ServiceModel;
using System.Xml.Serialization;

namespace KBpProtoBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBpProtoWCF", SessionMode = SessionMode.Required)]
    public interface IKBpProtoWCF
    {

        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBpProtoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_GetRecords", ReplyAction="http://kactus/IKBpProtoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_DataRequest", ReplyAction="http://kactus/IKBpProtoWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBpProtoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_GetParams", ReplyAction="http://kactus/IKBpProtoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_RowRequest", ReplyAction="http://kactus/IKBpProtoWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AS_Execute", ReplyAction="http://kactus/IKBpProtoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/ProgramLogin", ReplyAction="http://kactus/IKBpProtoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/Generic", ReplyAction="http://kactus/IKBpProtoWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBpProtoWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBpProtoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBpProtoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/GenerarRMT", ReplyAction="http://kactus/IKBpProtoWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBpProtoWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/EjecutarSQL", ReplyAction="http://kactus/IKBpProtoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/Procesar", ReplyAction="http://kactus/IKBpProtoWCF/ProcesarResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKBpProtoWCF/Progreso", ReplyAction="http://kactus/IKBpProtoWCF/ProgresoResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
