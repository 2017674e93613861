/*
 * Covers each IPCObject call the program publishes for collector A. xUnit builds a new instance
 * for every test, so the constructor runs before each one. It starts A through SpyStore so its
 * object exists, then kills A's real process so no heartbeats come from it. It then makes a proxy
 * over the client channel that the fixture registered.
 */
using CommonUtils.Managers;
using CommonUtils.Tools;
using IPCBridge.Models;
using IPCBridge.Models.Enum;
using Newtonsoft.Json.Linq;
using SpyManager.Server;
using System;
using System.Collections.Generic;
using Xunit;

namespace SpyManager.Tests
{
    /// <summary>
    /// 测试充当采集器，经 ipc://SpyManager/采集器标识 调用
    /// </summary>
    [Collection("Program")]
    public class IPCServerObjTests
    {
        private readonly ProgramFixture program;
        private readonly IPCObject spy;

        public IPCServerObjTests(ProgramFixture program)
        {
            this.program = program;
            SpyStore.Instance.SpyStart(ProgramFixture.KeyA);
            ProgramFixture.WaitUntil(() => ProcessTools.Exists(program.CollectorA));
            ProcessTools.KillProcess(program.CollectorA, true);
            spy = (IPCObject)Activator.GetObject(typeof(IPCObject), "ipc://SpyManager/" + ProgramFixture.KeyA);
        }

        [Fact]
        public void HeartBeatShowsOnline()
        {
            Assert.Equal(2, ProgramFixture.State(ProgramFixture.KeyA));
            // Remoting calls are synchronous, so the state has already changed when HeartBeat
            // returns and no waiting is needed.
            spy.HeartBeat();
            Assert.Equal(1, ProgramFixture.State(ProgramFixture.KeyA));
        }

        [Fact]
        public void TaskCompletedReachesUpTaskUrlAndShowsBusy()
        {
            spy.HeartBeat();
            // 9000000001 lies beyond the int range, and the id doubles as the text that
            // WaitUpstream searches for.
            spy.TaskCompleted(new TaskCompletedState { taskId = 9000000001, state = 1 });

            Assert.Contains("\"state\":1", program.WaitUpstream("/UpTaskUrl", "9000000001"));
            Assert.Equal(3, ProgramFixture.State(ProgramFixture.KeyA));
        }

        [Fact]
        public void ClosedCollectorCallsStillReachUpstream()
        {
            // The proxy made before SpyClose keeps working, so calls from a closed collector must
            // still be forwarded upstream.
            ProgramFixture.Http("SpyClose/", ProgramFixture.KeyA);

            spy.HeartBeat();
            spy.TaskCompleted(new TaskCompletedState { taskId = 9000000004, state = 1 });
            Assert.Contains("\"state\":1", program.WaitUpstream("/UpTaskUrl", "9000000004"));
        }

        [Fact]
        public void ErrorLogReachesUpLogUrlAndFreesLastRunCollector()
        {
            spy.HeartBeat();
            // A fresh lastTaskTime marks A busy (3); an Error log should then set it back to
            // online (1).
            SpyStore.Instance.IpcObjs[ProgramFixture.KeyA].lastTaskTime = DateTime.Now;
            Assert.Equal(3, ProgramFixture.State(ProgramFixture.KeyA));
            var message = Guid.NewGuid().ToString();

            spy.Log(new LogMessage { level = ExceptionLevel.Error, message = message });

            Assert.Equal((int)ExceptionLevel.Error, (int)JObject.Parse(program.WaitUpstream("/UpLogUrl", message))["level"]);
            Assert.Equal(1, ProgramFixture.State(ProgramFixture.KeyA));
        }

        [Fact]
        public void UploadBaseDataGoesToUploadOrUpdateUrl()
        {
            // admiss_times is the string "3" here. With Isupdate 0 the data goes to /UploadBaseUrl
            // and the inpatient numbers to /UpTaskUrl_test. With Isupdate 1 it must reach
            // /UpdateBaseUrl with admiss_times as a JSON integer.
            var data = new List<BasicData> { new BasicData { jzh = "J1", name = "N1", admiss_times = "3", inpatient_no = "P1" } };

            spy.UploadBaseData(data);
            Assert.Equal("J1", (string)JArray.Parse(program.WaitUpstream("/UploadBaseUrl", "J1"))[0]["jzh"]);
            Assert.Equal(new[] { "P1" }, JObject.Parse(program.WaitUpstream("/UpTaskUrl_test", "P1"))["inpatientnos"].ToObject<string[]>());

            ConfigManager.Set("Isupdate", "1");
            try
            {
                spy.UploadBaseData(data);
                Assert.Equal(JTokenType.Integer, JArray.Parse(program.WaitUpstream("/UpdateBaseUrl", "J1"))[0]["admiss_times"].Type);
            }
            finally
            {
                // Restored in finally because the value is written to the shared config file and
                // would otherwise reach later tests, even when an assert fails.
                ConfigManager.Set("Isupdate", "0");
            }
        }

        [Fact]
        public void UploadFilesCancelTaskAndCreateTaskReachTheirUrls()
        {
            spy.UploadFiles(new ReportDownDto { taskId = 9000000002, files = new List<string> { "f1.pdf" } });
            spy.CancelTask(9000000003);
            spy.CreateTask("patient-1");

            Assert.Contains("f1.pdf", program.WaitUpstream("/UploadUrl", "9000000002"));
            Assert.Equal(9000000003, (long)JObject.Parse(program.WaitUpstream("/CancelTaskUrl", "9000000003"))["id"]);
            // CancelTask is expected as a JSON object with an id, and CreateTask as a bare JSON
            // string.
            Assert.Equal("\"patient-1\"", program.WaitUpstream("/CreateTaskUrl", "patient-1"));
        }

        [Fact]
        public void GetTaskDataAndCountAnswerFromUpstream()
        {
            // The fake upstream answers "answer " plus path and query, so these show that each GET
            // appended the id as collectid and returned the reply unchanged.
            Assert.Equal("answer /GetTaskUrl?collectid=c1", spy.GetTaskData("c1"));
            Assert.Equal("answer /GetTaskCountUrl?collectid=c2", UploadInterface.GetTaskCount("c2"));
        }
    }
}
