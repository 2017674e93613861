/*
 * Checks the periodic reports the program sends to the fixture's fake upstream: queued logs, the
 * machine heartbeat and the collector heartbeat. Sending runs on the program's own schedule, so
 * each test finds its request by polling the recorded ones.
 */
using CommonUtils;
using IPCBridge.Models;
using IPCBridge.Models.Enum;
using Newtonsoft.Json.Linq;
using SpyManager.Server;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SpyManager.Tests
{
    [Collection("Program")]
    public class HeartBeatTests
    {
        private readonly ProgramFixture program;

        public HeartBeatTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void QueuedLogReachesUpLogUrl()
        {
            // A fresh Guid makes the body unique, so WaitUpstream cannot pick up an earlier log.
            var message = Guid.NewGuid().ToString();
            UploadInterface.UploadLog(new LogMessage { level = ExceptionLevel.Warning, message = message });

            var log = JObject.Parse(program.WaitUpstream("/UpLogUrl", message));
            Assert.Equal(message, (string)log["message"]);
            Assert.Equal((int)ExceptionLevel.Warning, (int)log["level"]);
        }

        [Fact]
        public void MachineHeartBeatReportsThisMachine()
        {
            // Any machine heartbeat will do, since each one should describe this same machine.
            var state = JsonHelper.FromJSON<MachineState>(program.WaitUpstream("/UpVMHeatUrl"));

            Assert.EndsWith("%", state.cpuUtilization);
            Assert.EndsWith("G", state.memoryAllowance);
            Assert.EndsWith("G", state.memoryTotal);
            Assert.EndsWith("kbps", state.uplinkRate);
            Assert.EndsWith("kbps", state.descendingRate);
            Assert.Equal(HttpServer.Instance.RebootUrl, state.url);
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(state.ip).AddressFamily);
            Assert.NotEmpty(state.disks);
        }

        [Fact]
        public void CollectorHeartBeatListsCollectorsInOrder()
        {
            var situation = JsonHelper.FromJSON<SpySituation>(program.WaitUpstream("/UpSpyHeatUrl"));

            Assert.Equal(HttpServer.Instance.SpyCloseUrl, situation.urlMap[0]);
            Assert.Equal(HttpServer.Instance.SpyStartUrl, situation.urlMap[1]);
            Assert.Equal(HttpServer.Instance.SpyStartUrl, situation.urlMap[2]);
            // Collectors keep the order of SpyProgramInfo.json, with virtualId as the 0-based
            // position; for example, C is third and gives "C:c:2".
            Assert.Equal(new[] { "A:a:0", "B:b:1", "C:c:2" }, situation.collectors.Select(c => c.type + ":" + c.key + ":" + c.virtualId));
            // C points at none.exe, so it never ran: it should be offline (2) with no last task
            // time.
            var neverStarted = situation.collectors[2];
            Assert.Equal(2, neverStarted.state);
            Assert.Null(neverStarted.beforeTime);
        }

        [Fact]
        public void CollectorHeartBeatGoesOnAfterAFailedRead()
        {
            var ipcObjs = SpyStore.Instance.IpcObjs;
            // A null IpcObjs makes the program's read for the collector heartbeat fail while the
            // sleep runs. The count is taken only after the sleep, so only heartbeats sent after
            // the restore can raise it.
            SpyStore.Instance.IpcObjs = null;
            Thread.Sleep(10500);
            var count = program.Count("/UpSpyHeatUrl");
            SpyStore.Instance.IpcObjs = ipcObjs;

            ProgramFixture.WaitUntil(() => program.Count("/UpSpyHeatUrl") > count);
        }
    }
}
