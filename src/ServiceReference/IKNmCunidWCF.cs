namespace KNmCunidBD.ServiceReference {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmCunidWCF", SessionMode=SessionMode.Required)]
    public interface IKNmCunidWCF {
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmCunidWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmCunidWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmCunidWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmCunidWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_GetParams", ReplyAction="http://kactus/IKNmCunidWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmCunidWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AS_Execute", ReplyAction="http://kactus/IKNmCunidWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/ProgramLogin", ReplyAction="http://kactus/IKNmCunidWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/Generic", ReplyAction="http://kactus/IKNmCunidWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmCunidWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmCunidWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmCunidWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/GenerarRMT", ReplyAction="http://kactus/IKNmCunidWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmCunidWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmCunidWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmCunidWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
