using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmFirseBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmFirseWCF", SessionMode = SessionMode.Required)]
    public interface IKactusService
    {
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmFirseWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmFirseWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmFirseWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmFirseWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmFirseWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmFirseWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AS_Execute", ReplyAction = "http://kactus/IKNmFirseWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmFirseWCF/ProgramLoginResponse")]
        System.Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/Generic", ReplyAction = "http://kactus/IKNmFirseWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        System.Int32 Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmFirseWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmFirseWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmFirseWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmFirseWCF/GenerarRMTResponse")]
        System.Int32 GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmFirseWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmFirseWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmFirseWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmFirseWCF/EjecutarSQLResponse")]
        System.Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
