/*
 * Defines a Flags enum whose members are single bits, so several call options combine with bitwise
 * OR into one int.
 */
namespace Dorranor {
    using System;
    
    
    [Flags()]
    public enum CallFlags : int {
        
        /// <summary>
        /// None is zero: InProcess | StoreResult yields 513, while HasFlag(None) is true for every
        /// value.
        /// </summary>
        None = 0,
        
        InProcess = 1,
        
        NonPersistent = 2,
        
        RemoveError = 4,
        
        DontDuplicate = 8,
        
        QueueDirect = 16,
        
        QueueWeb = 32,
        
        LargeParameters = 64,
        
        LargeResult = 128,
        
        StoreParameters = 256,
        
        StoreResult = 512,
        
        ConstructorIndex = 1024,
        
        CheckTarget = 2048,
        
        TraceRoute = 4096,
        
        ReportResult = 8192,
        
        EmailResult = 16384,
        
        DumpResult = 32768,
        
        IgnoreResult = 65536,
    }
}
