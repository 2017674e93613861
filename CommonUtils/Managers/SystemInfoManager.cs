/*
 * Samples this machine's CPU load, memory, network throughput, first IPv4 address and fixed-disk
 * space. It uses Windows performance counters, ComputerInfo from the VisualBasic library, DNS and
 * DriveInfo. The CPU and network counters are static and shared, so each reading is the rate since
 * the previous read of that same counter by any caller.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CommonUtils.Managers
{
    /// <summary>
    /// 本机状态信息
    /// </summary>
    public static class SystemInfoManager
    {
        /// <summary>
        /// Bytes per gigabyte; for example, 8589934592 bytes / GB = 8.00.
        /// </summary>
        private const double GB = 1024.0 * 1024 * 1024;
        private static PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        /// <summary>
        /// 速率计数器需保留上次采样，按 计数器名+网卡 缓存
        /// </summary>
        private static Dictionary<string, PerformanceCounter> networkCounters = new Dictionary<string, PerformanceCounter>();

        /// <summary>
        /// CPU 使用率（%）
        /// </summary>
        public static float CPULoad
        {
            // The first read returns 0, because NextValue needs two samples to compute a rate.
            get { return cpuCounter.NextValue(); }
        }

        /// <summary>
        /// 可用内存（G）
        /// </summary>
        public static double AvailMemory
        {
            get { return Math.Round(new ComputerInfo().AvailablePhysicalMemory / GB, 2); }
        }

        /// <summary>
        /// 物理内存容量（G）
        /// </summary>
        public static double PhysicalMemory
        {
            get { return Math.Round(new ComputerInfo().TotalPhysicalMemory / GB, 2); }
        }

        /// <summary>
        /// 上行速度（KB/s）
        /// </summary>
        public static double NetworkSentKBPS
        {
            get { return NetworkKBPS("Bytes Sent/sec"); }
        }

        /// <summary>
        /// 下行速度（KB/s）
        /// </summary>
        public static double NetworkRecvKBPS
        {
            get { return NetworkKBPS("Bytes Received/sec"); }
        }

        private static double NetworkKBPS(string counterName)
        {
            // Instance names are fetched on every call, so an interface that appears later gets
            // its own counter and joins the sum; cached counters are never removed.
            var bytes = new PerformanceCounterCategory("Network Interface").GetInstanceNames().Sum(i =>
            {
                PerformanceCounter counter;
                if (!networkCounters.TryGetValue(counterName + i, out counter))
                    networkCounters[counterName + i] = counter = new PerformanceCounter("Network Interface", counterName, i);
                return counter.NextValue();
            });
            // The sum is bytes per second over all interfaces, turned into KB/s; for example,
            // 2621440 bytes/s gives 2560.
            return Math.Round(bytes / 1024, 2);
        }

        /// <summary>
        /// 本机第一个 IPv4 地址
        /// </summary>
        public static string LocalIP
        {
            // First throws InvalidOperationException when the host has no IPv4 address.
            get { return Dns.GetHostAddresses(Dns.GetHostName()).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString(); }
        }

        /// <summary>
        /// 各固定磁盘的可用空间与总大小
        /// </summary>
        public static string Drives
        {
            get
            {
                // Only ready fixed drives are listed, each as, for example, "C:\ 12.34G/100.00G"
                // (free/total), joined by ';'. With no such drives the result is an empty string.
                return string.Join(";", DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                    .Select(d => string.Format("{0} {1:F2}G/{2:F2}G", d.Name, d.AvailableFreeSpace / GB, d.TotalSize / GB)));
            }
        }
    }
}
