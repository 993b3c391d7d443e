/*
 * Declares a WCF service contract for starting and stopping a whole service, for managing its
 * tasks one at a time, and for reading its status. Each void operation has a reply action, so a
 * caller waits for the reply before going on.
 */
namespace Dorranor {
    using System.Data;
    
    
    [System.ServiceModel.ServiceContractAttribute()]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Start", ReplyAction="http://tempuri.org/IService/StartResponse")]
        void Start();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Stop", ReplyAction="http://tempuri.org/IService/StopResponse")]
        void Stop();
        
        /// <summary>
        /// Start, stop, park and unpark of a task take only the thread name, so callers must pass
        /// the name the service side knows the task by.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/StartTask", ReplyAction="http://tempuri.org/IService/StartTaskResponse")]
        void StartTask(string threadName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/StopTask", ReplyAction="http://tempuri.org/IService/StopTaskResponse")]
        void StopTask(string threadName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ParkTask", ReplyAction="http://tempuri.org/IService/ParkTaskResponse")]
        void ParkTask(string threadName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/UnParkTask", ReplyAction="http://tempuri.org/IService/UnParkTaskResponse")]
        void UnParkTask(string threadName);
        
        /// <summary>
        /// The status comes back as a DataSet, which the client reads by table and column.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Status", ReplyAction="http://tempuri.org/IService/StatusResponse")]
        DataSet Status();
    }
}
