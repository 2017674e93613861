/*
 * Lazily created singleton that registers three HTTP listeners on the configured port, 8080 by
 * default. It keeps the URLs they return, and the heartbeat reports these upstream so the machine
 * can be rebooted and collectors started or stopped. The URL fields stay null until Register runs.
 */
using System;

namespace SpyManager.Server
{
    public class HttpServer
    {
        private static HttpServer instance;
        public static HttpServer Instance
        {
            get
            {
                if (instance == null)
                    instance = new HttpServer();
                return instance;
            }
        }

        /// <summary>
        /// Falls back to 8080 only when the config read returns null; an empty value is passed
        /// through unchanged.
        /// </summary>
        string port = CommonUtils.Managers.ConfigManager.Read("HttpListenPort") ?? "8080";

        public string RebootUrl;
        public string SpyStartUrl;
        public string SpyCloseUrl;

        private HttpServer()
        {
        }

        public void Register()
        {
            RebootUrl= CommonUtils.Tools.NetTools.RegisterHTTPListener(port, "Reboot/", Reboot);
            SpyStartUrl= CommonUtils.Tools.NetTools.RegisterHTTPListener<string>(port, "SpyStart/", SpyStart);
            SpyCloseUrl= CommonUtils.Tools.NetTools.RegisterHTTPListener<string>(port, "SpyClose/", SpyClose);
        }

        #region 监听接口处理




        private void Reboot()
        {
            CommonUtils.Tools.ProcessTools.Reboot();
        }
        private void SpyStart(string key)
        {
            SpyStore.Instance.SpyStart(key.Trim());
        }
        private void SpyClose(string key)
        {
            // If the closed collector is the one recorded as last run, the record is cleared.
            // SpyStore's monitor then calls SpyStart with an empty key, which finds no entry and
            // does nothing.
            if (CommonUtils.Managers.ConfigManager.Read(SpyStore.LastRun_ConfigName) == key.Trim())
                CommonUtils.Managers.ConfigManager.Set(SpyStore.LastRun_ConfigName, "");
            SpyStore.Instance.SpyClose(key.Trim());
        }
        #endregion
    }
}
