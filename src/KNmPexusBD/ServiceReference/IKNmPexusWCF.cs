namespace KNmPexusBD.ServiceReference
{
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPexusWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPexusWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPexusWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPexusWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPexusWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPexusWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPexusWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPexusWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AS_Execute", ReplyAction="http://kactus/IKNmPexusWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPexusWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/Generic", ReplyAction="http://kactus/IKNmPexusWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPexusWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPexusWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPexusWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPexusWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPexusWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPexusWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPexusWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
