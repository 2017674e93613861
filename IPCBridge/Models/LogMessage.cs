/*
 * Serializable log entry a collector sends through IPCObject.Log: an ExceptionLevel plus free
 * text.
 */
using IPCBridge.Models.Enum;
using System;

namespace IPCBridge.Models
{
    /// <summary>
    /// 采集器日志
    /// </summary>
    [Serializable]
    public class LogMessage
    {
        public ExceptionLevel level { get; set; }
        public string message { get; set; }
    }
}
