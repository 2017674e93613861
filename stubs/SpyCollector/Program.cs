using IPCBridge.Models;
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace SpyCollector
{
    /// <summary>
    /// 采集器替身：SpyManager 以参数 "SpyManager 采集器标识" 启动，
    /// 连接 ipc://SpyManager/采集器标识，每 5 秒调用一次 HeartBeat，直到被结束
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            var obj = (IPCObject)Activator.GetObject(typeof(IPCObject), string.Format("ipc://{0}/{1}", args[0], args[1]));
            while (true)
            {
                obj.HeartBeat();
                Console.WriteLine("HeartBeat " + args[1]);
                Thread.Sleep(5000);
            }
        }
    }
}
