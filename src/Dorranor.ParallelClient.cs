/*
 * Declares a WCF service contract for opening a batch of calls and reporting results against it.
 */
namespace Dorranor {
    
    
    [System.ServiceModel.ServiceContractAttribute()]
    public interface IParallelResults {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IParallelResults/NewBatch", ReplyAction="http://tempuri.org/IParallelResults/NewBatchResponse")]
        string NewBatch(string description, CallSet[] calls, CallSet resultCall);
        
        /// <summary>
        /// The result is sent as a string array tagged with mrKey and mrIndex, and the caller still
        /// waits for the reply message.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IParallelResults/SubmitResult", ReplyAction="http://tempuri.org/IParallelResults/SubmitResultResponse")]
        void SubmitResult(string[] result, string mrKey, int mrIndex);
    }
}
