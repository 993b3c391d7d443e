namespace Dorranor.DorranorWebServiceAdmin {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DorranorWebServiceAdmin.IAdmin")]
    public interface IAdmin {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/SetSecurityKey", ReplyAction="http://tempuri.org/IAdmin/SetSecurityKeyResponse")]
        void SetSecurityKey(string oldSecurityKey, string newSecurityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/SetSecurityKey", ReplyAction="http://tempuri.org/IAdmin/SetSecurityKeyResponse")]
        System.Threading.Tasks.Task SetSecurityKeyAsync(string oldSecurityKey, string newSecurityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/UpdateWebServiceAdmin", ReplyAction="http://tempuri.org/IAdmin/UpdateWebServiceAdminResponse")]
        int UpdateWebServiceAdmin(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/UpdateWebServiceAdmin", ReplyAction="http://tempuri.org/IAdmin/UpdateWebServiceAdminResponse")]
        System.Threading.Tasks.Task<int> UpdateWebServiceAdminAsync(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQuery", ReplyAction="http://tempuri.org/IAdmin/WebQueryResponse")]
        string WebQuery(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQuery", ReplyAction="http://tempuri.org/IAdmin/WebQueryResponse")]
        System.Threading.Tasks.Task<string> WebQueryAsync(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQueryAll", ReplyAction="http://tempuri.org/IAdmin/WebQueryAllResponse")]
        System.Data.DataSet WebQueryAll(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQueryAll", ReplyAction="http://tempuri.org/IAdmin/WebQueryAllResponse")]
        System.Threading.Tasks.Task<System.Data.DataSet> WebQueryAllAsync(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQueries", ReplyAction="http://tempuri.org/IAdmin/WebQueriesResponse")]
        System.Data.DataSet WebQueries(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQueries", ReplyAction="http://tempuri.org/IAdmin/WebQueriesResponse")]
        System.Threading.Tasks.Task<System.Data.DataSet> WebQueriesAsync(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebRecycle", ReplyAction="http://tempuri.org/IAdmin/WebRecycleResponse")]
        void WebRecycle(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebRecycle", ReplyAction="http://tempuri.org/IAdmin/WebRecycleResponse")]
        System.Threading.Tasks.Task WebRecycleAsync(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebRecycles", ReplyAction="http://tempuri.org/IAdmin/WebRecyclesResponse")]
        void WebRecycles(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebRecycles", ReplyAction="http://tempuri.org/IAdmin/WebRecyclesResponse")]
        System.Threading.Tasks.Task WebRecyclesAsync(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStart", ReplyAction="http://tempuri.org/IAdmin/WebStartResponse")]
        void WebStart(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStart", ReplyAction="http://tempuri.org/IAdmin/WebStartResponse")]
        System.Threading.Tasks.Task WebStartAsync(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStarts", ReplyAction="http://tempuri.org/IAdmin/WebStartsResponse")]
        void WebStarts(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStarts", ReplyAction="http://tempuri.org/IAdmin/WebStartsResponse")]
        System.Threading.Tasks.Task WebStartsAsync(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStop", ReplyAction="http://tempuri.org/IAdmin/WebStopResponse")]
        void WebStop(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStop", ReplyAction="http://tempuri.org/IAdmin/WebStopResponse")]
        System.Threading.Tasks.Task WebStopAsync(string securityKey, string applicationPoolName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStops", ReplyAction="http://tempuri.org/IAdmin/WebStopsResponse")]
        void WebStops(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebStops", ReplyAction="http://tempuri.org/IAdmin/WebStopsResponse")]
        System.Threading.Tasks.Task WebStopsAsync(string securityKey, string[] applicationPoolNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQuery", ReplyAction="http://tempuri.org/IAdmin/ServiceQueryResponse")]
        string ServiceQuery(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQuery", ReplyAction="http://tempuri.org/IAdmin/ServiceQueryResponse")]
        System.Threading.Tasks.Task<string> ServiceQueryAsync(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQueryAll", ReplyAction="http://tempuri.org/IAdmin/ServiceQueryAllResponse")]
        System.Data.DataSet ServiceQueryAll(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQueryAll", ReplyAction="http://tempuri.org/IAdmin/ServiceQueryAllResponse")]
        System.Threading.Tasks.Task<System.Data.DataSet> ServiceQueryAllAsync(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQueries", ReplyAction="http://tempuri.org/IAdmin/ServiceQueriesResponse")]
        System.Data.DataSet ServiceQueries(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceQueries", ReplyAction="http://tempuri.org/IAdmin/ServiceQueriesResponse")]
        System.Threading.Tasks.Task<System.Data.DataSet> ServiceQueriesAsync(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStart", ReplyAction="http://tempuri.org/IAdmin/ServiceStartResponse")]
        void ServiceStart(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStart", ReplyAction="http://tempuri.org/IAdmin/ServiceStartResponse")]
        System.Threading.Tasks.Task ServiceStartAsync(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStarts", ReplyAction="http://tempuri.org/IAdmin/ServiceStartsResponse")]
        void ServiceStarts(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStarts", ReplyAction="http://tempuri.org/IAdmin/ServiceStartsResponse")]
        System.Threading.Tasks.Task ServiceStartsAsync(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStop", ReplyAction="http://tempuri.org/IAdmin/ServiceStopResponse")]
        void ServiceStop(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStop", ReplyAction="http://tempuri.org/IAdmin/ServiceStopResponse")]
        System.Threading.Tasks.Task ServiceStopAsync(string securityKey, string serviceName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStops", ReplyAction="http://tempuri.org/IAdmin/ServiceStopsResponse")]
        void ServiceStops(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/ServiceStops", ReplyAction="http://tempuri.org/IAdmin/ServiceStopsResponse")]
        System.Threading.Tasks.Task ServiceStopsAsync(string securityKey, string[] serviceNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQuerySites", ReplyAction="http://tempuri.org/IAdmin/WebQuerySitesResponse")]
        System.Data.DataSet WebQuerySites(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/WebQuerySites", ReplyAction="http://tempuri.org/IAdmin/WebQuerySitesResponse")]
        System.Threading.Tasks.Task<System.Data.DataSet> WebQuerySitesAsync(string securityKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/QueryEventLogs", ReplyAction="http://tempuri.org/IAdmin/QueryEventLogsResponse")]
        string[] QueryEventLogs(string securityKey, int daysBack, bool includeEverything);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdmin/QueryEventLogs", ReplyAction="http://tempuri.org/IAdmin/QueryEventLogsResponse")]
        System.Threading.Tasks.Task<string[]> QueryEventLogsAsync(string securityKey, int daysBack, bool includeEverything);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AdminClient : System.ServiceModel.ClientBase<IAdmin>, IAdmin {
        
        public AdminClient() {
        }
        
        public AdminClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AdminClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdminClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdminClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetSecurityKey(string oldSecurityKey, string newSecurityKey) {
            base.Channel.SetSecurityKey(oldSecurityKey, newSecurityKey);
        }
        
        public System.Threading.Tasks.Task SetSecurityKeyAsync(string oldSecurityKey, string newSecurityKey) {
            return base.Channel.SetSecurityKeyAsync(oldSecurityKey, newSecurityKey);
        }
        
        public int UpdateWebServiceAdmin(string securityKey) {
            return base.Channel.UpdateWebServiceAdmin(securityKey);
        }
        
        public System.Threading.Tasks.Task<int> UpdateWebServiceAdminAsync(string securityKey) {
            return base.Channel.UpdateWebServiceAdminAsync(securityKey);
        }
        
        public string WebQuery(string securityKey, string applicationPoolName) {
            return base.Channel.WebQuery(securityKey, applicationPoolName);
        }
        
        public System.Threading.Tasks.Task<string> WebQueryAsync(string securityKey, string applicationPoolName) {
            return base.Channel.WebQueryAsync(securityKey, applicationPoolName);
        }
        
        public System.Data.DataSet WebQueryAll(string securityKey) {
            return base.Channel.WebQueryAll(securityKey);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> WebQueryAllAsync(string securityKey) {
            return base.Channel.WebQueryAllAsync(securityKey);
        }
        
        public System.Data.DataSet WebQueries(string securityKey, string[] applicationPoolNames) {
            return base.Channel.WebQueries(securityKey, applicationPoolNames);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> WebQueriesAsync(string securityKey, string[] applicationPoolNames) {
            return base.Channel.WebQueriesAsync(securityKey, applicationPoolNames);
        }
        
        public void WebRecycle(string securityKey, string applicationPoolName) {
            base.Channel.WebRecycle(securityKey, applicationPoolName);
        }
        
        public System.Threading.Tasks.Task WebRecycleAsync(string securityKey, string applicationPoolName) {
            return base.Channel.WebRecycleAsync(securityKey, applicationPoolName);
        }
        
        public void WebRecycles(string securityKey, string[] applicationPoolNames) {
            base.Channel.WebRecycles(securityKey, applicationPoolNames);
        }
        
        public System.Threading.Tasks.Task WebRecyclesAsync(string securityKey, string[] applicationPoolNames) {
            return base.Channel.WebRecyclesAsync(securityKey, applicationPoolNames);
        }
        
        public void WebStart(string securityKey, string applicationPoolName) {
            base.Channel.WebStart(securityKey, applicationPoolName);
        }
        
        public System.Threading.Tasks.Task WebStartAsync(string securityKey, string applicationPoolName) {
            return base.Channel.WebStartAsync(securityKey, applicationPoolName);
        }
        
        public void WebStarts(string securityKey, string[] applicationPoolNames) {
            base.Channel.WebStarts(securityKey, applicationPoolNames);
        }
        
        public System.Threading.Tasks.Task WebStartsAsync(string securityKey, string[] applicationPoolNames) {
            return base.Channel.WebStartsAsync(securityKey, applicationPoolNames);
        }
        
        public void WebStop(string securityKey, string applicationPoolName) {
            base.Channel.WebStop(securityKey, applicationPoolName);
        }
        
        public System.Threading.Tasks.Task WebStopAsync(string securityKey, string applicationPoolName) {
            return base.Channel.WebStopAsync(securityKey, applicationPoolName);
        }
        
        public void WebStops(string securityKey, string[] applicationPoolNames) {
            base.Channel.WebStops(securityKey, applicationPoolNames);
        }
        
        public System.Threading.Tasks.Task WebStopsAsync(string securityKey, string[] applicationPoolNames) {
            return base.Channel.WebStopsAsync(securityKey, applicationPoolNames);
        }
        
        public string ServiceQuery(string securityKey, string serviceName) {
            return base.Channel.ServiceQuery(securityKey, serviceName);
        }
        
        public System.Threading.Tasks.Task<string> ServiceQueryAsync(string securityKey, string serviceName) {
            return base.Channel.ServiceQueryAsync(securityKey, serviceName);
        }
        
        public System.Data.DataSet ServiceQueryAll(string securityKey) {
            return base.Channel.ServiceQueryAll(securityKey);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> ServiceQueryAllAsync(string securityKey) {
            return base.Channel.ServiceQueryAllAsync(securityKey);
        }
        
        public System.Data.DataSet ServiceQueries(string securityKey, string[] serviceNames) {
            return base.Channel.ServiceQueries(securityKey, serviceNames);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> ServiceQueriesAsync(string securityKey, string[] serviceNames) {
            return base.Channel.ServiceQueriesAsync(securityKey, serviceNames);
        }
        
        public void ServiceStart(string securityKey, string serviceName) {
            base.Channel.ServiceStart(securityKey, serviceName);
        }
        
        public System.Threading.Tasks.Task ServiceStartAsync(string securityKey, string serviceName) {
            return base.Channel.ServiceStartAsync(securityKey, serviceName);
        }
        
        public void ServiceStarts(string securityKey, string[] serviceNames) {
            base.Channel.ServiceStarts(securityKey, serviceNames);
        }
        
        public System.Threading.Tasks.Task ServiceStartsAsync(string securityKey, string[] serviceNames) {
            return base.Channel.ServiceStartsAsync(securityKey, serviceNames);
        }
        
        public void ServiceStop(string securityKey, string serviceName) {
            base.Channel.ServiceStop(securityKey, serviceName);
        }
        
        public System.Threading.Tasks.Task ServiceStopAsync(string securityKey, string serviceName) {
            return base.Channel.ServiceStopAsync(securityKey, serviceName);
        }
        
        public void ServiceStops(string securityKey, string[] serviceNames) {
            base.Channel.ServiceStops(securityKey, serviceNames);
        }
        
        public System.Threading.Tasks.Task ServiceStopsAsync(string securityKey, string[] serviceNames) {
            return base.Channel.ServiceStopsAsync(securityKey, serviceNames);
        }
        
        public System.Data.DataSet WebQuerySites(string securityKey) {
            return base.Channel.WebQuerySites(securityKey);
        }
        
        public System.Threading.Tasks.Task<System.Data.DataSet> WebQuerySitesAsync(string securityKey) {
            return base.Channel.WebQuerySitesAsync(securityKey);
        }
        
        public string[] QueryEventLogs(string securityKey, int daysBack, bool includeEverything) {
            return base.Channel.QueryEventLogs(securityKey, daysBack, includeEverything);
        }
        
        public System.Threading.Tasks.Task<string[]> QueryEventLogsAsync(string securityKey, int daysBack, bool includeEverything) {
            return base.Channel.QueryEventLogsAsync(securityKey, daysBack, includeEverything);
        }
    }
}
