/*
 * When not interactive this runs as a Windows service. Otherwise it runs the same startup sequence
 * in the console and then blocks on input forever, so the background tasks keep running.
 */
using SpyManager.Server;
using System;
using System.ServiceProcess;

namespace SpyManager
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            if (!Environment.UserInteractive)
            {
                ServiceBase.Run(new MainService());
                return;
            }

            var hb = new HeartBeat();


            UploadInterface.Register();
            HttpServer.Instance.Register();
            SpyStore.Instance.Register();
            hb.Run();

            while(true)
            Console.ReadLine();
        }

    }
}
