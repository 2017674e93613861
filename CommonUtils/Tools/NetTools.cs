/*
 * Small HTTP helpers. One is a listener that runs a callback for each request on a background loop
 * and reports a callback URL built from the first local IPv4 address. The other is a WebClient
 * call for GET or JSON POST.
 */
using CommonUtils.Managers;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CommonUtils.Tools
{
    public static class NetTools
    {
        /// <summary>
        /// 监听 http://+:端口/路径，每个请求执行 action 后返回 200；返回供上游回调的地址
        /// </summary>
        public static string RegisterHTTPListener(string port, string path, Action action)
        {
            // The body is still read and converted, but this callback ignores it.
            return RegisterHTTPListener<string>(port, path, body => action());
        }

        /// <summary>
        /// 同上，请求体文本作为参数交给 action
        /// </summary>
        public static string RegisterHTTPListener<T>(string port, string path, Action<T> action)
        {
            var listener = new HttpListener();
            // The + wildcard accepts any host name. HttpListener requires prefixes to end with
            // '/', so path is expected to end with one, for example "SpyStart/".
            listener.Prefixes.Add(string.Format("http://+:{0}/{1}", port, path));
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    // Requests are handled one at a time on this loop, so a slow action delays the
                    // next request.
                    var context = listener.GetContext();
                    try
                    {
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            body = reader.ReadToEnd();
                        // Convert.ChangeType turns the text into T, for example "5" into 5 for
                        // int. A failure in the conversion or in the action is only logged, and
                        // the request still gets 200.
                        action((T)Convert.ChangeType(body, typeof(T)));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            return string.Format("http://{0}:{1}/{2}", SystemInfoManager.LocalIP, port, path);
        }

        /// <summary>
        /// POST 时以 UTF-8 JSON 提交 param，否则 GET url+param；返回响应内容
        /// </summary>
        public static string HttpRequest(string url, string param, bool isPost = true)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (!isPost)
                    return client.DownloadString(url + param);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(url, param);
            }
        }
    }
}
