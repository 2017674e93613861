/*
 * Writes the collector list and config, starts the fake upstream and an IPC client channel, then
 * starts the program once. Collector A runs the real collector, B runs a copy with a 2-second task
 * timeout, and C points at a missing file. Received requests are kept as path and body pairs under
 * a lock, for WaitUpstream and Count to search. Dispose calls SpyStore.Unregister before killing
 * both collector copies.
 */
using CommonUtils;
using CommonUtils.Managers;
using CommonUtils.Tools;
using SpyManager.Models;
using SpyManager.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SpyManager.Tests
{
    /// <summary>
    /// 按服务宿主的方式（MainService.OnStart）启动一次程序，所有测试共用；
    /// 并在 127.0.0.1:9000 监听上游地址，记录收到的请求
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const string KeyA = "a", KeyB = "b", KeyC = "c";
        public readonly string CollectorA = Path.Combine(MachineTools.CurrentFolder, "SpyCollector.exe");
        /// <summary>
        /// A separate file name lets ProcessTools tell B's processes apart from A's.
        /// </summary>
        public readonly string CollectorB = Path.Combine(MachineTools.CurrentFolder, "SpyCollectorB.exe");
        private readonly List<string[]> received = new List<string[]>();

        public class Host : MainService
        {
            /// <summary>
            /// Exposes the protected OnStart so tests can start the service without a service host.
            /// </summary>
            public void Start() { OnStart(null); }
        }

        public ProgramFixture()
        {
            File.Copy(CollectorA, CollectorB, true);
            File.WriteAllText(Path.Combine(MachineTools.CurrentFolder, "SpyProgramInfo.json"), JsonHelper.ToJSON(new[]
            {
                new SpyPorgramInfo { SpyKey = KeyA, SpyName = "A", StartSpyPath = CollectorA, TaskTimeoutSec = 600 },
                new SpyPorgramInfo { SpyKey = KeyB, SpyName = "B", StartSpyPath = CollectorB, TaskTimeoutSec = 2 },
                new SpyPorgramInfo { SpyKey = KeyC, SpyName = "C", StartSpyPath = Path.Combine(MachineTools.CurrentFolder, "none.exe"), TaskTimeoutSec = 600 },
            }));
            // Reset before Start, so values left by an earlier run do not carry over.
            ConfigManager.Set(SpyStore.LastRun_ConfigName, "");
            ConfigManager.Set("Isupdate", "0");

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:9000/");
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var path = context.Request.Url.PathAndQuery;
                    lock (received)
                        received.Add(new[] { path, new StreamReader(context.Request.InputStream).ReadToEnd() });
                    // Echoing path and query lets tests check GET requests through the reply.
                    var answer = Encoding.UTF8.GetBytes("answer " + path);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });

            // One client channel serves the whole process; proxies made with Activator.GetObject
            // use it.
            ChannelServices.RegisterChannel(new IpcClientChannel("ipc client", new BinaryClientFormatterSinkProvider()), false);
            new Host().Start();
        }

        /// <summary>
        /// 等待上游收到路径为 path、内容含 part 的请求，返回其内容
        /// </summary>
        public string WaitUpstream(string path, string part = "")
        {
            string body = null;
            WaitUntil(() =>
            {
                lock (received)
                    body = received.Where(r => r[0] == path && r[1].Contains(part)).Select(r => r[1]).FirstOrDefault();
                return body != null;
            });
            return body;
        }

        public int Count(string path)
        {
            lock (received)
                return received.Count(r => r[0] == path);
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // Polls every 200 ms, and fails with "timed out" once the deadline has passed
                // while the condition is still false.
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
        }

        public static int State(string key)
        {
            // Single throws unless exactly one collector has this key.
            return SpyStore.Instance.GetInfos().Single(i => i.key == key).state;
        }

        public static void Http(string path, string body)
        {
            // Always a POST, with the body sent raw as JSON content; for example, "a" for
            // SpyStart/.
            NetTools.HttpRequest("http://127.0.0.1:8080/" + path, body);
        }

        public void Dispose()
        {
            SpyStore.Instance.Unregister();
            ProcessTools.KillProcess(CollectorA, true);
            ProcessTools.KillProcess(CollectorB, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("Program")] shares this one ProgramFixture instance.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
