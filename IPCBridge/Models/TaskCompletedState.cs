/*
 * Serializable arguments of IPCObject.TaskCompleted and UploadFiles. Both carry a long taskId, so
 * ids beyond the int range, for example 9000000001, pass intact.
 */
using System;
using System.Collections.Generic;

namespace IPCBridge.Models
{
    /// <summary>
    /// 任务完成状况
    /// </summary>
    [Serializable]
    public class TaskCompletedState
    {
        public long taskId { get; set; }
        public int state { get; set; }
    }

    /// <summary>
    /// 采集成果
    /// </summary>
    [Serializable]
    public class ReportDownDto
    {
        public long taskId { get; set; }
        public List<string> files { get; set; }
    }
}
