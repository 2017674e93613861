/*
 * Windows service host. On start it launches, in order, the upload queue worker, the HTTP command
 * listeners, the collector store with its IPC channel and monitor, and then the heartbeat loops.
 * Any exception from these steps is printed and rethrown, so the service fails to start.
 */
using CommonUtils;
using SpyManager.Server;
using System;  
using System.ComponentModel;
using System.Configuration;
using System.Management;
using System.ServiceProcess;

namespace SpyManager
{
    public class MainService : ServiceBase
    {

        

        /// <summary>
        /// Read once when the type is initialized, and null if the app setting is absent.
        /// </summary>
        public static string LogPath = ConfigurationManager.AppSettings["LogPath"];

        HeartBeat heartBeat;
        HttpServer httpServer;

        private System.ComponentModel.IContainer components = null;
        public MainService()
        {
            InitializeComponent();
            heartBeat = new HeartBeat();
            httpServer=HttpServer.Instance;

        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Console.WriteLine("启动服务");
                UploadInterface.Register();
                httpServer.Register();
                SpyStore.Instance.Register();
                heartBeat.Run();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            # region 设置线程托管

            this.components = new System.ComponentModel.Container();

            this.ServiceName = "Service1";
            # endregion
        }
    }
}
