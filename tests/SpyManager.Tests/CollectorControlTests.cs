using CommonUtils.Managers;
using CommonUtils.Tools;
using SpyManager.Server;
using System;
using System.IO;
using Xunit;

namespace SpyManager.Tests
{
    [Collection("Program")]
    public class CollectorControlTests
    {
        private readonly ProgramFixture program;

        public CollectorControlTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void SpyStartRunsCollectorAndShowsItOnline()
        {
            ProgramFixture.Http("SpyStart/", ProgramFixture.KeyA);

            Assert.Equal(ProgramFixture.KeyA, ConfigManager.Read(SpyStore.LastRun_ConfigName));
            // Starting is asynchronous, so the test polls until the process exists and the
            // collector reports online (1).
            ProgramFixture.WaitUntil(() => ProcessTools.Exists(program.CollectorA) && ProgramFixture.State(ProgramFixture.KeyA) == 1);
        }

        [Fact]
        public void SpyCloseKillsCollectorThatAnotherFollowed()
        {
            ProgramFixture.Http("SpyStart/", ProgramFixture.KeyB);
            ProgramFixture.Http("SpyStart/", ProgramFixture.KeyA);
            ProgramFixture.Http("SpyClose/", ProgramFixture.KeyB);

            ProgramFixture.WaitUntil(() => !ProcessTools.Exists(program.CollectorB));
            // B was not the last collector started, yet closing it must still end its process and
            // show it offline (2).
            Assert.Equal(2, ProgramFixture.State(ProgramFixture.KeyB));
        }

        [Fact]
        public void SpyCloseOfLastRunCollectorClearsLastRun()
        {
            ProgramFixture.Http("SpyStart/", ProgramFixture.KeyA);
            ProgramFixture.Http("SpyClose/", ProgramFixture.KeyA);

            // LastRun is expected to be cleared to an empty string, not removed.
            Assert.Equal("", ConfigManager.Read(SpyStore.LastRun_ConfigName));
        }

        [Fact]
        public void StartFailsWhileThePortIsTaken()
        {
            // The fixture's Host already owns the listening ports, so a second Start must throw;
            // any exception type passes.
            Assert.ThrowsAny<Exception>(() => new ProgramFixture.Host().Start());
        }

        [Fact]
        public void SpyStartWithEmptyOrUnknownKeyStartsNothing()
        {
            var lastRun = ConfigManager.Read(SpyStore.LastRun_ConfigName);

            ProgramFixture.Http("SpyStart/", "");
            ProgramFixture.Http("SpyStart/", "unknown");

            Assert.Equal(lastRun, ConfigManager.Read(SpyStore.LastRun_ConfigName));
            Assert.False(SpyStore.Instance.IpcObjs.ContainsKey(""));
            Assert.False(SpyStore.Instance.IpcObjs.ContainsKey("unknown"));
        }

        [Fact]
        public void RebootRunsShutdown()
        {
            // Five levels up from the output folder is the stubs folder. Putting it first in PATH
            // lets ProcessTools.Reboot's shutdown call reach a program there that writes
            // shutdown.log in the current directory.
            var stubs = Path.GetFullPath(Path.Combine(MachineTools.CurrentFolder, "../../../../../stubs"));
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            File.Delete("shutdown.log");

            ProgramFixture.Http("Reboot/", "");

            ProgramFixture.WaitUntil(() => File.Exists("shutdown.log") && File.ReadAllText("shutdown.log").Contains("shutdown -r -t 0"));
        }

        [Fact]
        public void MonitorRestartsCollectorAfterTaskTimeout()
        {
            ProgramFixture.Http("SpyStart/", ProgramFixture.KeyB);
            // B's TaskTimeoutSec is 2 in the fixture, so the monitor should restart it soon. A
            // changed runTime together with the online state shows the restart happened.
            var runTime = SpyStore.Instance.IpcObjs[ProgramFixture.KeyB].runTime;

            ProgramFixture.WaitUntil(() => SpyStore.Instance.IpcObjs[ProgramFixture.KeyB].runTime != runTime && ProgramFixture.State(ProgramFixture.KeyB) == 1);
        }
    }
}
