using System;
using System.Collections.Generic;

namespace IPCBridge.Models
{
    /// <summary>
    /// 采集器心跳状态
    /// </summary>
    [Serializable]
    public class SpySituation
    {
        /// <summary>
        /// 状态对应的操作地址
        /// </summary>
        public Dictionary<int, string> urlMap { get; set; }
        public List<CollectorInfo> collectors { get; set; }
    }

    /// <summary>
    /// 单个采集器状态
    /// </summary>
    [Serializable]
    public class CollectorInfo
    {
        /// <summary>
        /// 最近一次任务时间
        /// </summary>
        public string beforeTime { get; set; }
        public string type { get; set; }
        public string key { get; set; }
        public string virtualId { get; set; }
        /// <summary>
        /// 1 在线  2 离线  3 忙碌
        /// </summary>
        public int state { get; set; }
    }
}
