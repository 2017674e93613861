/*
 * Holds the collector program list loaded from a JSON file and a table of timing records for
 * collectors started in this process, and it supervises the collector named by the SpyLastRun
 * setting. Register creates the table, opens the IPC channel and starts a monitor loop. That loop
 * restarts the supervised collector when it has no record, or when its last task activity (or its
 * start time, if there was none) is older than its TaskTimeoutSec. GetInfos turns the records into
 * state codes for the heartbeat.
 */
using CommonUtils.Tools;
using IPCBridge;
using IPCBridge.Models;
using SpyManager.Model;
using SpyManager.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace SpyManager.Server
{
    /// <summary>
    ///    1、SpyPorgramInfos 数组存储的采集器信息（采集模块启动信息）    IpcObjs 当前运行的采集器信息
    ///  2、主程序向  SpyPorgramInfos中的每个启动信息添加心跳监听  如该信息不存在新建 SpyTimes ，存入IpcObjs  ，存在则清空  IpcObjs信息中SpyTimes信息
    ///  3、采集器每次执行命令或者返回结果都会更新状态 
    ///  心跳信息由两方组成 1、当前采集器状态变化时，主程序会刷新上次获取采集器状状态的时间，设置采集器写入心跳的时间       当启动时，设置采集器写入心跳和写入命令的时间为启动时间    但前采集器状态由主程序判定
    ///                      2、主程序固定时间向上游汇报心跳包
    ///  
    ///  
    ///  任务 指标这两个指标较为重要  当获取了这两个指标 可以判断程序的工作状态  以及向上游推送相关数据
    ///  
    /// </summary>
    [Serializable]
    public class SpyStore
    {
        private static SpyStore instance;

        public static SpyStore Instance
        {
            get
            {
                if (instance == null)
                    instance = new SpyStore();
                return instance;
            }


        }
        #region 配置信息

        /// <summary>
        /// 心跳线程关闭标识
        /// </summary>
        volatile bool isExit = false;
        private const string channelName = "SpyManager";

        private const string SpyInfo_ConfigName = "SpyProgramInfoPath";

        public const string LastRun_ConfigName = "SpyLastRun";

        private const string RestartInterval_ConfigName = "RestartInterval";

        #endregion

        private List<SpyPorgramInfo> SpyPorgramInfos;

        private IPCServer _IPCServer;

        int RestartInterval;
        DateTime StartTime;
        public ConcurrentDictionary<string,SpyTimes> IpcObjs;

        /// <summary>
        /// 离线报警时间
        /// </summary>
        TimeSpan OfflineTS = TimeSpan.FromSeconds(30);

        /// <summary>
        /// 采集器已空闲报警时间
        /// </summary>
        TimeSpan FreeTS = TimeSpan.FromMinutes(4);

        private SpyStore() {
            
            // A setting of 0 or less, or an absent one, disables CheckRestartInterval. A
            // non-numeric value makes int.Parse throw during construction.
            RestartInterval = int.Parse(CommonUtils.Managers.ConfigManager.Read(RestartInterval_ConfigName) ?? "0");

            StartTime = DateTime.Now;

            var SpyInfoPath = CommonUtils.Managers.ConfigManager.Read(SpyInfo_ConfigName);
            // Path.Combine keeps an absolute configured path as it is; a relative one is resolved
            // against the program folder.
            SpyInfoPath = System.IO.Path.Combine(CommonUtils.Tools.MachineTools.CurrentFolder, SpyInfoPath);
            if (!System.IO.File.Exists(SpyInfoPath)){
                var fs = System.IO.File.Create(SpyInfoPath);
                fs.Close();
            }
            var content=CommonUtils.Tools.TxtTools.ReadTxTContent(SpyInfoPath);
            // An empty file gets a sample entry written as JSON, and the in-memory list is then
            // emptied. No collector is managed until the file is edited and the program is started
            // again.
            if (string.IsNullOrWhiteSpace(content))
            {
                SpyPorgramInfos = new List<SpyPorgramInfo>();
                SpyPorgramInfos.Add(new SpyPorgramInfo()
                {
                    SpyKey = Guid.NewGuid().ToString(),
                    SpyName = "示例采集器",
                    StartSpyPath = "C:/1.exe",
                    TaskTimeoutSec = 600
                });
                System.IO.File.AppendAllText(SpyInfoPath, CommonUtils.JsonHelper.ToJSON(SpyPorgramInfos));
                SpyPorgramInfos.Clear();
            }
            else
            SpyPorgramInfos = CommonUtils.JsonHelper.FromJSON<List<SpyPorgramInfo>>(content);
        }


        private void MonitorSpy()
        {
            while (!isExit)
            {
                try
                {
                    // An absent setting becomes an empty key. That key is not in the table, so the
                    // else branch calls SpyStart with it.
                    var lastRunSpyId = CommonUtils.Managers.ConfigManager.Read(LastRun_ConfigName)??"";
                    if (IpcObjs.ContainsKey(lastRunSpyId))
                    {

                        int ToSec = -1;
                        foreach (var item in SpyPorgramInfos)
                        {
                            if (item.SpyKey == lastRunSpyId)
                            {
                                ToSec = item.TaskTimeoutSec;
                            }
                        }
                        if (ToSec == -1)
                        {
                            continue;
                        }
                        // Example: with TaskTimeoutSec 600, activity 601 seconds ago triggers a
                        // restart and 599 seconds ago does not. While lastTaskTime is still
                        // MinValue, the 600 seconds count from runTime.
                        if (IpcObjs[lastRunSpyId].lastTaskTime!=DateTime.MinValue)   
                        {
                            if (DateTime.Now - IpcObjs[lastRunSpyId].lastTaskTime > TimeSpan.FromSeconds(ToSec))
                                SpyStart(lastRunSpyId);
                        }
                        else
                        {
                            if (DateTime.Now - IpcObjs[lastRunSpyId].runTime > TimeSpan.FromSeconds(ToSec))
                                SpyStart(lastRunSpyId);
                        }

                        
                    }
                    else
                        SpyStart(lastRunSpyId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                Thread.Sleep(10 * 1000);
            }
        }

        public void Register()
        {
            // Created here, not in the constructor, so IpcObjs is null until Register runs.
            IpcObjs = new ConcurrentDictionary<string, SpyTimes>();
            _IPCServer = new IPCServer(channelName);
            _IPCServer.Register();
            Task.Run(MonitorSpy);
        }

        public void Unregister()
        {
             isExit = true;
        }


        /// <summary>
        /// Unknown keys are ignored. The IPC object for a key is registered once and then reused.
        /// Its record is replaced with a fresh SpyTimes whose runTime is now, which restarts the
        /// timeout clock. Exceptions are printed and swallowed.
        /// </summary>
        public void SpyStart(string key)
        {
            try
            {
                var spyInfo = SpyPorgramInfos.Find(i => i.SpyKey == key);
                if (spyInfo == null)
                    return;
                if (!_IPCServer.ObjsName.Contains(key))
                    _IPCServer.RegisterObject<IPCServerObj>(key);
                var obj = _IPCServer.GetObject<IPCServerObj>(key);
                obj.spyKey = key;
                if (!IpcObjs.ContainsKey(key))
                    IpcObjs.TryAdd(key, new SpyTimes());
                else
                    IpcObjs[key] = new SpyTimes();

                // Polls every 200 ms until no process with this path remains, so the new instance
                // never overlaps an old one.
                while (CommonUtils.Tools.ProcessTools.Exists(spyInfo.StartSpyPath))//若找到同一目录的进程，则结束之
                {
                    CommonUtils.Tools.ProcessTools.KillProcess(spyInfo.StartSpyPath,false);
                    Thread.Sleep(200);
                }


                Console.WriteLine("Run"+spyInfo.StartSpyPath);
                CommonUtils.Tools.ProcessTools.RunProcess(spyInfo.StartSpyPath, "SpyManager " + key);
                // Makes this collector the one the monitor supervises.
                CommonUtils.Managers.ConfigManager.Set(LastRun_ConfigName, key);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }
        /// <summary>
        /// Does nothing unless the key is configured and present in the table. Removing the record
        /// makes GetInfos report state 2. SpyLastRun is left unchanged here.
        /// </summary>
        public void SpyClose(string key)
        {
            var spyInfo = SpyPorgramInfos.Find(i => i.SpyKey == key);
            if (spyInfo == null||!IpcObjs.ContainsKey(key))
                return;
            IpcObjs.TryRemove(key, out _);
           
            if (CommonUtils.Tools.ProcessTools.Exists(spyInfo.StartSpyPath))
                CommonUtils.Tools.ProcessTools.KillProcess(spyInfo.StartSpyPath, false);
        }

        /// <summary>
        /// State 3 means heard from within 30 seconds and with task activity within 4 minutes.
        /// State 1 means heard from but idle longer than that. State 2 means silent for 30 seconds
        /// or absent from the table. A freshly started collector shows 2 until its first heartbeat.
        /// virtualId is the list index.
        /// </summary>
        public List<CollectorInfo> GetInfos()
        {
            var infos = new List<CollectorInfo>();
            for (int i = 0; i < SpyPorgramInfos.Count; i++)
            {
                var item = SpyPorgramInfos[i];
                var info = new CollectorInfo();

                if (IpcObjs.ContainsKey(item.SpyKey))
                {
                    info.beforeTime = IpcObjs[item.SpyKey].lastTaskTime.ToString("yyyy-MM-dd HH:mm:ss");
                    if (DateTime.Now - IpcObjs[item.SpyKey].lastCallTime < OfflineTS)
                        if (DateTime.Now - IpcObjs[item.SpyKey].lastTaskTime < FreeTS)
                            info.state = 3;
                        else
                            info.state = 1;
                    else
                        info.state = 2;
                }
                else
                {
                    info.beforeTime = null;
                    info.state = 2;
                }
                info.type = item.SpyName;
                info.key = item.SpyKey;
                info.virtualId = i.ToString();
                infos.Add(info);
            }

            return infos;
        }

        /// <summary>
        /// Called on each task completion. Once RestartInterval seconds have passed since this
        /// store was created, it closes every tracked collector and calls RebootSelf. For example,
        /// with 3600 the first completion after one hour triggers it.
        /// </summary>
        public void CheckRestartInterval()
        {
            if (RestartInterval <= 0)
                return;
            if (DateTime.Now-StartTime >TimeSpan.FromSeconds(RestartInterval))
            {
                // The keys are snapshotted before SpyClose removes entries.
                var keys=IpcObjs.Keys.ToList();
                foreach(var key in keys)
                    SpyClose(key);
                CommonUtils.Tools.MachineTools.RebootSelf();
            }
        }
    }
}
