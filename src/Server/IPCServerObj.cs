/*
 * Per-collector object exposed on the IPC channel. Each callback refreshes that collector's
 * timestamps in SpyStore.IpcObjs and hands the payload to UploadInterface. spyKey is set by
 * SpyStore.SpyStart and selects the SpyTimes entry to update. If the key is not in the table, the
 * timestamp update is skipped but the upload still happens.
 */
using IPCBridge.Models;
using IPCBridge.Models.Enum;
using System;
using System.Collections.Generic;

namespace SpyManager.Server
{
    /// <summary>
    /// 主程序与采集器通信实体
    /// </summary>
    public class IPCServerObj : IPCObject
    {
        public string spyKey;

        public event Action OnTaskCompleted = null;
        public override void HeartBeat()
        {
            // lastCallTime decides online versus offline in SpyStore.GetInfos.
            if (SpyStore.Instance.IpcObjs.TryGetValue(spyKey, out var spyTimes))
                spyTimes.lastCallTime=DateTime.Now;
        }
        public override void Log(LogMessage msg)
        {
            if (msg.level == ExceptionLevel.Error)
            {
                // An error log resets lastTaskTime to MinValue for the last-run collector read
                // from config, not for this object's spyKey. The monitor then measures that
                // collector's timeout from runTime instead.
                var lastRunSpyId = CommonUtils.Managers.ConfigManager.Read(SpyStore.LastRun_ConfigName)??"";
                if (!string.IsNullOrEmpty(lastRunSpyId)&&SpyStore.Instance.IpcObjs.ContainsKey(lastRunSpyId))
                    SpyStore.Instance.IpcObjs[lastRunSpyId].lastTaskTime = DateTime.MinValue;
            }
            UploadInterface.UploadLog(msg);
        }
        public override void TaskCompleted(TaskCompletedState completedState)
        {
            // Runs before the upload is queued, so a due restart can happen while this completion
            // is still unsent.
            SpyStore.Instance.CheckRestartInterval();
            if (SpyStore.Instance.IpcObjs.TryGetValue(spyKey, out var spyTimes))
                spyTimes.lastTaskTime = DateTime.Now;
            UploadInterface.UploadTaskState(completedState);
        }
        public override void UploadBaseData(List<BasicData> data)
        {
            if (SpyStore.Instance.IpcObjs.TryGetValue(spyKey, out var spyTimes))
                spyTimes.lastTaskTime = DateTime.Now;
            UploadInterface.UploadBaseData(data);
        }
        public override void UploadFiles(ReportDownDto data)
        {
            UploadInterface.UploadFiles(data);
        }
        public override void CancelTask(long taskId)
        {
            UploadInterface.CancelTask(taskId);
        }

        public override void CreateTask(string patientID)
        {
            UploadInterface.CreateTask(patientID);
        }

        /// <summary>
        /// The only callback that returns a value; it waits for the HTTP round trip.
        /// </summary>
        public override string GetTaskData(string collectid)
        {
            return UploadInterface.GetTaskData(collectid);
        }
    }
}
