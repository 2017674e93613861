/*
 * Finds, kills and starts processes by program file path, and reboots the machine; Exists and
 * KillProcess both rely on the same Find match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CommonUtils.Tools
{
    public static class ProcessTools
    {
        /// <summary>
        /// 运行指定程序文件的进程：进程名为文件名（不含扩展名），
        /// Mono 下托管程序进程名为 mono-sgen，按 /proc/进程号/cmdline 中的程序文件名匹配
        /// </summary>
        private static List<Process> Find(string path)
        {
            var fileName = Path.GetFileName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            // For "/opt/SpyCollector.exe", a process named SpyCollector matches directly. A
            // mono-sgen process matches through /proc when one of its NUL-separated cmdline
            // arguments has the file name SpyCollector.exe. Where /proc is absent, only the name
            // test applies.
            return Process.GetProcesses().Where(p =>
            {
                try
                {
                    if (p.ProcessName == name)
                        return true;
                    var cmdline = "/proc/" + p.Id + "/cmdline";
                    return File.Exists(cmdline) && File.ReadAllText(cmdline).Split('\0').Any(a => Path.GetFileName(a) == fileName);
                }
                catch (Exception)
                {
                    // A process that has exited or denies access counts as no match.
                    return false;
                }
            }).ToList();
        }

        public static bool Exists(string path)
        {
            return Find(path).Count > 0;
        }

        public static void KillProcess(string path, bool waitForExit)
        {
            foreach (var p in Find(path))
            {
                // Each process has its own try, so one failed Kill still lets the others be
                // killed; WaitForExit has no timeout.
                try
                {
                    p.Kill();
                    if (waitForExit)
                        p.WaitForExit();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// 在程序所在目录启动程序
        /// </summary>
        public static void RunProcess(string path, string args)
        {
            // With UseShellExecute false, path must be an executable. A relative path is resolved
            // against the current directory to find the working folder.
            Process.Start(new ProcessStartInfo(path, args)
            {
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(path)),
                UseShellExecute = false
            });
        }

        /// <summary>
        /// 重启本机
        /// </summary>
        public static void Reboot()
        {
            // shutdown is found through PATH, not through a fixed location.
            Process.Start(new ProcessStartInfo("shutdown", "-r -t 0") { UseShellExecute = false });
        }
    }
}
