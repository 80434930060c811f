namespace jallevo.SyvivoLog {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SyvivoLog.IAppLogService")]
    public interface IAppLogService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAppLogService/LogError", ReplyAction="http://tempuri.org/IAppLogService/LogErrorResponse")]
        System.IAsyncResult BeginLogError(string appName, string header, string details, string exception, System.AsyncCallback callback, object asyncState);
        
        void EndLogError(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IAppLogService/LogVineError", ReplyAction="http://tempuri.org/IAppLogService/LogVineErrorResponse")]
        System.IAsyncResult BeginLogVineError(string appName, string header, string details, string exception, string toAddress, System.AsyncCallback callback, object asyncState);
        
        void EndLogVineError(System.IAsyncResult result);
    }
}
