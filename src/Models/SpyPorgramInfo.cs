using System;

namespace SpyManager.Models
{
    /// <summary>
    /// 采集器信息
    /// </summary>
    [Serializable]
    public class SpyPorgramInfo
    {
        /// <summary>
        /// 采集程序唯一标识  
        /// </summary>
        public string SpyKey { get; set; }

        /// <summary>
        /// 采集程序名称
        /// </summary>
        public string SpyName { get; set; }

        /// <summary>
        /// 启动加载采集器路径
        /// </summary>
        public string StartSpyPath { get; set; }

        /// <summary>
        /// 任务超过指定时间为超时  单位  秒
        /// </summary>
        public int TaskTimeoutSec { set; get; }

        /// <summary>
        /// Entries come from the JSON list file read by SpyStore. With TaskTimeoutSec = 600,
        /// MonitorSpy restarts a collector after 600 s without activity.
        /// </summary>
        public SpyPorgramInfo() { }
    }
}
