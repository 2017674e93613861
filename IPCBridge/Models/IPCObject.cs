/*
 * Contract between collectors and the main program: the main program implements and publishes it,
 * and collectors call it through remoting proxies. Serializable arguments are copied into the
 * server process, and GetTaskData's string result travels back to the caller.
 */
using System;
using System.Collections.Generic;

namespace IPCBridge.Models
{
    /// <summary>
    /// 采集器调用主程序的通信接口
    /// </summary>
    public abstract class IPCObject : MarshalByRefObject
    {
        /// <summary>
        /// 对象永不过期
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public abstract void HeartBeat();
        public abstract void Log(LogMessage msg);
        public abstract void TaskCompleted(TaskCompletedState completedState);
        public abstract void UploadBaseData(List<BasicData> data);
        public abstract void UploadFiles(ReportDownDto data);
        public abstract void CancelTask(long taskId);
        public abstract void CreateTask(string patientID);
        public abstract string GetTaskData(string collectid);
    }
}
