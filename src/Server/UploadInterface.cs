/*
 * Sends data to upstream HTTP endpoints whose URLs come from config. Most public methods only
 * enqueue a closure. A single loop started by Register dequeues at most one item per 100 ms pass
 * and runs it on its own task, so calls return at once, sends can overlap, and nothing is sent
 * before Register. Each underscore-prefixed worker reads its URL, serializes the payload to JSON
 * and posts it. A failure is printed and dropped, never retried. GetTaskData and GetTaskCount skip
 * the queue and return the response text, or an empty string on failure.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SpyManager.Server
{
    public class UploadInterface
    {
        /// <summary>
        /// Set by Unregister. The loop stops after its current pass and leaves queued items unsent.
        /// </summary>
        static private volatile bool isExit = false;
        /// <summary>
        /// The only state shared between the enqueuing threads (heartbeat loops and IPC callbacks)
        /// and the consumer loop; ConcurrentQueue lets both sides work without locks.
        /// </summary>
        private static ConcurrentQueue<Action> uploadQueue = new ConcurrentQueue<Action>();
        public UploadInterface() { }
        /// <summary>
        /// 初始化上传处理线程
        /// </summary>
        public static void Register()
        {
            Task.Run(() =>
            {
                while (!isExit)
                {
                    // At one dequeue per 100 ms pass, throughput is about ten items a second, so a
                    // burst of 50 items takes roughly 5 seconds to drain.
                    if (uploadQueue.Count > 0)
                    {
                        Action action;
                        if (uploadQueue.TryDequeue(out action))
                        {
                            // Not awaited: a slow request does not delay the next dequeue. Each
                            // worker catches its own exceptions.
                            Task.Run(action);
                        }
                    }
                    Thread.Sleep(100);
                }
            });
        }
        public static void Unregister() {
            isExit = true;
        }


        /// <summary>
        /// 上传采集器心跳状态
        /// </summary>
        /// <param name="hbSpy"></param>
        public static void UpHeartBeatSpy(IPCBridge.Models.SpySituation hbSpy)
        {
             uploadQueue.Enqueue(() => _upHeartBeatSpy(hbSpy));
        }

        /// <summary>
        /// Posts the collector status to the UpSpyHeatUrl setting.
        /// </summary>
        public static void _upHeartBeatSpy(IPCBridge.Models.SpySituation hbSpy)
        {
            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("UpSpyHeatUrl");
                var jsonParam = CommonUtils.JsonHelper.ToJSON(hbSpy);
                CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传采集器状态异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 上传虚拟机心跳状态
        /// </summary>
        /// <param name="hbMachine"></param>
        public static void UpHeartBeatMachine(IPCBridge.Models.MachineState hbMachine)
        {
            uploadQueue.Enqueue(() => _upHeartBeatMachine(hbMachine));
        }
        /// <summary>
        /// Posts machine metrics to UpVMHeatUrl. After a failure, the next heartbeat carries fresh
        /// metrics.
        /// </summary>
        public static void _upHeartBeatMachine(IPCBridge.Models.MachineState hbMachine)
        {
            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("UpVMHeatUrl");
                var jsonParam = CommonUtils.JsonHelper.ToJSON(hbMachine);
                CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传虚拟机状态异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 上传日志
        /// </summary>
        /// <param name="msg"></param>
        public static void UploadLog(IPCBridge.Models.LogMessage msg)
        {
            uploadQueue.Enqueue(() => _uploadLog(msg));
        }
        /// <summary>
        /// Prints the message before posting, so logs stay visible locally even when the upload
        /// fails.
        /// </summary>
        public static void _uploadLog(IPCBridge.Models.LogMessage msg)
        {
            try
            {
                Console.WriteLine(msg);
                string url = CommonUtils.Managers.ConfigManager.Read("UpLogUrl");
                var jsonParam = CommonUtils.JsonHelper.ToJSON(msg);
                string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                Console.WriteLine("日志上传结果" + str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传日志异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 上传任务完成状况
        /// </summary>
        /// <param name="completedState"></param>
        public static void UploadTaskState( IPCBridge.Models.TaskCompletedState completedState)
        {
            uploadQueue.Enqueue(() => _uploadTaskState(completedState));
        }
        /// <summary>
        /// Posts a task completion to UpTaskUrl and prints the response text.
        /// </summary>
        public static void _uploadTaskState(IPCBridge.Models.TaskCompletedState completedState)
        {
            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("UpTaskUrl");
                var jsonParam = CommonUtils.JsonHelper.ToJSON(completedState);
                string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                Console.WriteLine("上传任务完成情况"+str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传任务完成情况异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 上传基础数据
        /// </summary>
        /// <param name="data"></param>
        public static void UploadBaseData(List<IPCBridge.Models.BasicData> data)
        {
            uploadQueue.Enqueue(() => _uploadBaseData(data));
        }
        /// <summary>
        /// Isupdate equal to "1" selects the update path, which sends only jzh, name and
        /// admiss_times per record to UpdateBaseUrl. Any other value, or an absent one, posts the
        /// full records to UploadBaseUrl. If Convert.ToInt32 cannot convert an admiss_times value,
        /// it throws and the whole batch is dropped with the printed error.
        /// </summary>
        public static void _uploadBaseData(List<IPCBridge.Models.BasicData> data)
        {
            try
            {
                bool isupdate = CommonUtils.Managers.ConfigManager.Read("Isupdate") == "1";
                if (isupdate)
                {
                    string url = CommonUtils.Managers.ConfigManager.Read("UpdateBaseUrl");
                    var updatedata = data.Select(a => new IPCBridge.Models.BasicDataUpdate { jzh = a.jzh, name = a.name, admiss_times = Convert.ToInt32(a.admiss_times)}).ToList();
                    string jsonParam = CommonUtils.JsonHelper.ToJSON(updatedata);
                    Console.WriteLine("更新基础数据入参{0}", jsonParam);
                    string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                    Console.WriteLine("接口返回值{0}", str);
                }
                else
                {
                    string url = CommonUtils.Managers.ConfigManager.Read("UploadBaseUrl");
                    var jsonParam = CommonUtils.JsonHelper.ToJSON(data);
                    Console.WriteLine("基础数据入参{0}", jsonParam);
                    CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                    #region 自动生成任务测试
                    // After a non-empty full upload, a second request posts every record's
                    // inpatient_no to UpTaskUrl_test. It does not check the first response, and an
                    // exception from either request stops the rest.
                    if (data.Count() > 0)
                    {
                        string url_createtsk = CommonUtils.Managers.ConfigManager.Read("UpTaskUrl_test");
                        
                        var inpatientnos = new IPCBridge.Models.InpatientNo();
                        inpatientnos.inpatientnos =  data.Select(a => a.inpatient_no).ToArray();

                        var jsonParam_curatsk = CommonUtils.JsonHelper.ToJSON(inpatientnos);
                        string resulttxt_curatsk = CommonUtils.Tools.NetTools.HttpRequest(url_createtsk, jsonParam_curatsk);
                        Console.WriteLine("生成任务返回接口{0}", resulttxt_curatsk);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传患者基础数据异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 上传结果数据
        /// </summary>
        /// <param name="data"></param>
        public static void UploadFiles(IPCBridge.Models.ReportDownDto data)
        {
            uploadQueue.Enqueue(() => _uploadFiles(data));
        }
        /// <summary>
        /// 上传结果数据
        /// </summary>
        /// <param name="data"></param>
        public static void _uploadFiles(IPCBridge.Models.ReportDownDto data)
        {
            try
            {

                string url = CommonUtils.Managers.ConfigManager.Read("UploadUrl");
                var jsonParam = CommonUtils.JsonHelper.ToJSON(data);
                string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                Console.WriteLine("上报采集" + jsonParam);
                Console.WriteLine("上报采集成果" + str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("上传采集成果异常: ");
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// 回退任务
        /// </summary>
        /// <param name="taskId"></param>
        public static void CancelTask(long taskId)
        {
            uploadQueue.Enqueue(() => _cancelTask(taskId));
        }
        /// <summary>
        /// 回退任务
        /// </summary>
        /// <param name="taskId"></param>
        public static void _cancelTask(long taskId)
        {
            try
            {

                string url = CommonUtils.Managers.ConfigManager.Read("CancelTaskUrl");
                // The id is wrapped in an anonymous object, so the body has a single id property.
                var jsonParam = CommonUtils.JsonHelper.ToJSON(new { id = taskId });
                string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                Console.WriteLine("任务作废" + str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("任务作废操作异常: ");
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// 生成任务
        /// </summary>
        /// <param name="patientID"></param>
        public static void CreateTask(string patientID)
        {
            uploadQueue.Enqueue(() => _createTask(patientID));
        }
        public static void _createTask(string patientID)
        {
            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("CreateTaskUrl");
                // The bare string is serialized, not wrapped in an object as in _cancelTask.
                var jsonParam = CommonUtils.JsonHelper.ToJSON(patientID);
                string str = CommonUtils.Tools.NetTools.HttpRequest(url, jsonParam);
                Console.WriteLine("生成任务" + str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("生成任务操作异常: ");
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread; IPCServerObj.GetTaskData calls it, so the
        /// collector's IPC call waits for this request. The id is added as a query string, so "abc"
        /// becomes "?collectid=abc", and it is passed with false as HttpRequest's third argument.
        /// Returns an empty string if the request throws.
        /// </summary>
        public static string GetTaskData(string collectid)
        {
            string str="";

            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("GetTaskUrl");
                Console.WriteLine("GetTaskUrl:" + url + "collectid:" + collectid);
                collectid="?collectid="+collectid;
                str = CommonUtils.Tools.NetTools.HttpRequest(url, collectid,false);
                Console.WriteLine("获取任务" + str);

            }
            catch (Exception ex)
            {
                Console.WriteLine("任务获取失败");
                Console.WriteLine(ex);
            }
            return str;
        }

        /// <summary>
        /// Same pattern as GetTaskData but reads GetTaskCountUrl, and returns an empty string on
        /// failure.
        /// </summary>
        public static string GetTaskCount(string collectid)
        {
            string str = "";

            try
            {
                string url = CommonUtils.Managers.ConfigManager.Read("GetTaskCountUrl");
                collectid = "?collectid=" + collectid;
                str = CommonUtils.Tools.NetTools.HttpRequest(url, collectid, false);
                Console.WriteLine("获取任务数量：" + str);
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取任务数量失败");
                Console.WriteLine(ex);
            }
            return str;
        }
    }
}
