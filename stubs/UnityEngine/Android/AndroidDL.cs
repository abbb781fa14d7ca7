// Stands in for the app's download plug-in com.pi.xdv360.androiddownload.AndroidDL: an HTTP download to a file on its
// own thread, telling its DownloadListener proxy onProgressChanged(bytes so far) and onComplete(cancelled, error)
// from that thread, as the Java class does.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.AndroidJava
{
    [JavaClass("com.pi.xdv360.androiddownload.AndroidDL")]
    internal class AndroidDL
    {
        static readonly HttpClient http = new HttpClient();
        AndroidJavaProxy listener;
        volatile bool cancelled;

        public void SetListener(AndroidJavaProxy listener)
        {
            this.listener = listener;
        }

        public void StartDownload(string url, string path)
        {
            new Thread(() => Download(url, path)) { IsBackground = true }.Start();
        }

        public void CancelDownload()
        {
            cancelled = true;
        }

        void Download(string url, string path)
        {
            string error = null;
            try
            {
                using HttpResponseMessage response = http.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                using Stream from = response.Content.ReadAsStream();
                using FileStream to = File.Create(path);
                byte[] buffer = new byte[64 * 1024];
                long done = 0;
                int n;
                while (!cancelled && (n = from.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, n);
                    done += n;
                    listener.Invoke("onProgressChanged", new object[] { done });
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            listener.Invoke("onComplete", new object[] { cancelled, error });
        }
    }
}
