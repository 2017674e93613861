/*
 * Serializable records passed from a collector through IPC. BasicDataUpdate holds admiss_times as
 * an int while BasicData keeps it as a string, so JSON built from an update carries a number
 * there. InpatientNo wraps just the inpatient numbers.
 */
using System;

namespace IPCBridge.Models
{
    /// <summary>
    /// 患者基础数据
    /// </summary>
    [Serializable]
    public class BasicData
    {
        public string jzh { get; set; }
        public string name { get; set; }
        public string admiss_times { get; set; }
        public string inpatient_no { get; set; }
    }

    /// <summary>
    /// 更新患者基础数据
    /// </summary>
    [Serializable]
    public class BasicDataUpdate
    {
        public string jzh { get; set; }
        public string name { get; set; }
        public int admiss_times { get; set; }
    }

    /// <summary>
    /// 住院号列表
    /// </summary>
    [Serializable]
    public class InpatientNo
    {
        public string[] inpatientnos { get; set; }
    }
}
