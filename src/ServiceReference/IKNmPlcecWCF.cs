using System;
using System.ServiceModel;
namespace KNmPlcecBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ServiceReference.IKNmPlcecWCF", Namespace = "http://kactus", SessionMode = SessionMode.Required)]
    public interface IKNmPlcecWCF

    {

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object[] Params, ref object OwnerData);
       
        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AS_Execute", ReplyAction = "http://kactus/IKNmPlcecWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmPlcecWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/Generic", ReplyAction = "http://kactus/IKNmPlcecWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        Int32 Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmPlcecWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmPlcecWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmPlcecWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmPlcecWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        Int32 GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmPlcecWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmPlcecWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmPlcecWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }


}
