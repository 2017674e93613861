/*
 * Sends two periodic heartbeats upstream from background loops: machine metrics about every 4
 * seconds and collector status about every 10 seconds. Each loop wakes every 100 ms, compares the
 * time since its last send with its interval, and enqueues the payload through UploadInterface.
 * The only state the loops share is isExit, which Exit sets to stop both after their current pass.
 * Both callers run Run after HttpServer and SpyStore are registered, so the payloads carry the
 * registered URLs and the collector table.
 */
using SpyManager.Server;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SpyManager.Server
{
    public class HeartBeat
    {
        /// <summary>
        /// Volatile so that a value set by Exit on another thread is seen by both loop tasks.
        /// </summary>
        volatile bool isExit = false;

        /// <summary>
        /// Intervals are in milliseconds. Because each check follows a 100 ms delay, the real
        /// spacing is the interval plus up to about 100 ms.
        /// </summary>
        int intervalMachineMs = 4000;
        int intervalSpyMs = 10000;
        DateTime lastSetMachineDT;
        DateTime lastSetSpyInfoDT;

        public HeartBeat()
        {
            // MinValue makes the first check pass, so both heartbeats go out within the first 100
            // ms.
            lastSetMachineDT = DateTime.MinValue;
            lastSetSpyInfoDT = DateTime.MinValue;
        }

        public void Run()
        {
            Console.WriteLine("Run");
            Task.Run(async () =>
            {
                while (!isExit)
                {
                    try
                    {
                        await Task.Delay(100);
                        // The timestamp is updated only after the enqueue, so if building the
                        // payload throws, the next pass retries 100 ms later.
                        if (DateTime.Now - lastSetMachineDT > TimeSpan.FromMilliseconds(intervalMachineMs))
                        {
                            var ms = new IPCBridge.Models.MachineState()
                            {
                                cpuUtilization = string.Format("{0}%", CommonUtils.Managers.SystemInfoManager.CPULoad),
                                memoryAllowance = string.Format("{0}G", CommonUtils.Managers.SystemInfoManager.AvailMemory), //可用内存
                                memoryTotal = string.Format("{0}G", CommonUtils.Managers.SystemInfoManager.PhysicalMemory),	//物理内存容量
                                uplinkRate = string.Format("{0}kbps", CommonUtils.Managers.SystemInfoManager.NetworkSentKBPS), //上行速度
                                descendingRate = string.Format("{0}kbps", CommonUtils.Managers.SystemInfoManager.NetworkRecvKBPS), //下行速度
                                url = HttpServer.Instance.RebootUrl,
                                ip = CommonUtils.Managers.SystemInfoManager.LocalIP,
                                disks = CommonUtils.Managers.SystemInfoManager.Drives,
                            };

                            UploadInterface.UpHeartBeatMachine(ms);

                            lastSetMachineDT = DateTime.Now;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }

            });

            Task.Run(async () =>
            {
                while (!isExit)
                {
                    try
                    {
                        await Task.Delay(100);
                        if (DateTime.Now - lastSetSpyInfoDT > TimeSpan.FromMilliseconds(intervalSpyMs))
                        {
                            //spy状态
                            var urlMap = new Dictionary<int, string>();
                            // Keys are the state codes produced by SpyStore.GetInfos. They tell
                            // upstream which URL to call for a collector in each state.
                            urlMap.Add(0, HttpServer.Instance.SpyCloseUrl);
                            urlMap.Add(1, HttpServer.Instance.SpyStartUrl);
                            urlMap.Add(2, HttpServer.Instance.SpyStartUrl);//状态2为离线，离线情况 都需要重启

                            var spyS = new IPCBridge.Models.SpySituation()
                            {
                                urlMap = urlMap,
                                collectors = SpyStore.Instance.GetInfos(),
                            };
                            UploadInterface.UpHeartBeatSpy(spyS);
                            lastSetSpyInfoDT = DateTime.Now;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }

            });
          
        }

        public void Exit()
        {
            isExit = true;
        }
    }
}
