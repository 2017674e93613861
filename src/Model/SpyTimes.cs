using System;

namespace SpyManager.Model
{
    /// <summary>
    /// Per-collector timestamps, held in SpyStore.IpcObjs and replaced with a fresh instance on
    /// every start.
    /// </summary>
    public class SpyTimes
    {
        /// <summary>
        /// 任务运行开始时间，仅当运行失败
        /// </summary> 
        public DateTime runTime { get; set; }

        /// <summary>
        /// 最近一次心跳包时间时间
        /// </summary>
        public DateTime lastCallTime { get; set; }
        /// <summary>
        /// 当前任务最近一次状态时间时间
        /// </summary>
        public DateTime lastTaskTime { get; set; }
        /// <summary>
        /// 初始心跳包时间为最小时间     ，初始
        /// </summary>
        public SpyTimes()
        {

            // MinValue means never seen. MonitorSpy then measures the timeout from runTime, and
            // GetInfos reports the collector offline.
            lastCallTime = DateTime.MinValue;
            lastTaskTime = DateTime.MinValue;
            runTime = DateTime.Now;
        }

    }
}
