using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmPdiprBD.ServiceReference
{
    using System;
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPdiprWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IAppServerWcfService
    {
        #region Midas
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPdiprWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPdiprWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPdiprWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPdiprWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPdiprWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPdiprWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AS_Execute", ReplyAction="http://kactus/IKNmPdiprWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		#endregion

        #region KNmPdipr
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPdiprWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
		[OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/Generic", ReplyAction="http://kactus/IKNmPdiprWCF/GenericResponse")]
		[ServiceKnownType(typeof(object[]))]
		int	Generic( object[] pDataIN , out object[] pDataOUT );        
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPdiprWCF/BuscarFechaServidorResponse")]
		DateTime	BuscarFechaServidor();                
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPdiprWCF/ActualizarSalidasResponse")]
		void		ActualizarSalidas( string pStCodProg );
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPdiprWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo( object[] pArrPrograma  , string pStParams , string pStTipUsua , string pStCodUsua , out object[] pDataOUT );
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPdiprWCF/GenerarRMTResponse")]
		[ServiceKnownType(typeof(object[]))]
		int			GenerarRMT( object[] pDataIN );
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPdiprWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
		void		AsignaEmpresa( object[] pDataIN );   
        
        [OperationContractAttribute(Action="http://kactus/IKNmPdiprWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPdiprWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
		int	EjecutarSQL( object[] pDataIN , out object[] pDataOUT , out string pStError );    
        #endregion
    }
}
