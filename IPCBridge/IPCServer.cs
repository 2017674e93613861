/*
 * Hosts one IPC server channel and publishes MarshalByRefObject instances on it by name. Register
 * must run before clients connect. Each RegisterObject builds a T through its parameterless
 * constructor and marshals it, so remote calls reach that very instance. The instance is also kept
 * in objs, so the host process can use the same object through GetObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace IPCBridge
{
    /// <summary>
    /// 进程间通信服务端，采集器通过 ipc://通道名/对象名 访问发布的对象
    /// </summary>
    public class IPCServer
    {
        private string channelName;
        private Dictionary<string, MarshalByRefObject> objs = new Dictionary<string, MarshalByRefObject>();

        /// <summary>
        /// 已发布的对象名
        /// </summary>
        public List<string> ObjsName = new List<string>();

        public IPCServer(string channelName)
        {
            this.channelName = channelName;
        }

        /// <summary>
        /// 注册通道；Unix 下通道是临时目录中的套接字文件，上次未正常退出时残留的文件需先删除
        /// </summary>
        public void Register()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                File.Delete(Path.Combine(Path.GetTempPath(), channelName));
            ChannelServices.RegisterChannel(new IpcServerChannel(channelName), false);
        }

        /// <summary>
        /// 新建对象并以指定名称发布
        /// </summary>
        public void RegisterObject<T>(string name) where T : MarshalByRefObject, new()
        {
            var obj = new T();
            RemotingServices.Marshal(obj, name);
            objs[name] = obj;
            ObjsName.Add(name);
        }

        /// <summary>
        /// 获取已发布的对象
        /// </summary>
        public T GetObject<T>(string name) where T : MarshalByRefObject
        {
            // An unknown name throws KeyNotFoundException; a wrong T throws InvalidCastException.
            return (T)objs[name];
        }
    }
}
