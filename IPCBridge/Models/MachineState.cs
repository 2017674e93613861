/*
 * Machine heartbeat payload. Every field is a string, so units travel inside the values, for
 * example a trailing % for CPU, G for memory and kbps for rates.
 */
using System;

namespace IPCBridge.Models
{
    /// <summary>
    /// 虚拟机心跳状态
    /// </summary>
    [Serializable]
    public class MachineState
    {
        public string cpuUtilization { get; set; }
        public string memoryAllowance { get; set; }
        public string memoryTotal { get; set; }
        public string uplinkRate { get; set; }
        public string descendingRate { get; set; }
        /// <summary>
        /// 重启地址
        /// </summary>
        public string url { get; set; }
        public string ip { get; set; }
        public string disks { get; set; }
    }
}
