// Part of the Unity engine stand-in: WWW, WWWForm and UnityWebRequest, real HTTP (HttpClient) and file:// reads in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One transfer in the background: the body, progress and Unity's error text.
    internal sealed class Transfer
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        long received, total = -1;
        volatile bool done;

        public byte[] data = new byte[0];
        public string error, httpError;

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1 : total > 0 ? (float)Interlocked.Read(ref received) / total : 0; } }

        public Transfer(string url, Func<HttpContent> content)
        {
            Task.Run(() => Run(url, content));
        }

        async Task Run(string url, Func<HttpContent> content)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = url.Substring(7);
                    if (!File.Exists(path)) error = "Couldn't open file " + path;
                    else { data = await File.ReadAllBytesAsync(path, cancel.Token); received = total = data.Length; }
                    return;
                }
                var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (content != null) request.Content = content();
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    total = response.Content.Headers.ContentLength ?? -1;
                    var body = new MemoryStream();
                    using (Stream s = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        var buffer = new byte[65536];
                        int n;
                        while ((n = await s.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            body.Write(buffer, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    data = body.ToArray();
                    if (!response.IsSuccessStatusCode) httpError = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested) { error = "Request aborted"; }
            catch (Exception e)
            {
                error = e is HttpRequestException || e is OperationCanceledException || e is IOException ? "Cannot connect to destination host" : e.Message;
            }
            finally { done = true; }
        }

        public void Abort() { cancel.Cancel(); }
    }

    public class WWW : IDisposable, IDone
    {
        readonly Transfer transfer;

        public WWW(string url)
        {
            transfer = new Transfer(url, null);
        }

        public bool isDone { get { return transfer.isDone; } }
        public float progress { get { return transfer.progress; } }
        // Like Unity: a failed connection, or the HTTP status of a non-2xx answer ("404 Not Found"); null while loading or on success.
        public string error { get { return isDone ? transfer.error ?? transfer.httpError : null; } }
        public byte[] bytes { get { return isDone ? transfer.data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }

        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

        public void Dispose() { if (!isDone) transfer.Abort(); }
    }

    // Form fields and files for a POST: url-encoded, or multipart as soon as it holds a file.
    public class WWWForm
    {
        readonly List<(string name, string value, byte[] data, string fileName)> parts = new List<(string, string, byte[], string)>();

        public void AddField(string fieldName, string value) { parts.Add((fieldName, value, null, null)); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { parts.Add((fieldName, null, contents, fileName)); }

        internal HttpContent Content()
        {
            if (!parts.Exists(p => p.data != null))
                return new FormUrlEncodedContent(parts.ConvertAll(p => new KeyValuePair<string, string>(p.name, p.value)));
            var multipart = new MultipartFormDataContent();
            foreach (var p in parts)
            {
                if (p.data == null) { multipart.Add(new StringContent(p.value ?? "", Encoding.UTF8), p.name); continue; }
                var file = new ByteArrayContent(p.data);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(file, p.name, p.fileName ?? p.name);
            }
            return multipart;
        }
    }

    public class AsyncOperation : IDone
    {
        readonly Func<bool> done;
        internal AsyncOperation(Func<bool> done) { this.done = done; }
        public bool isDone { get { return done(); } }
    }
}

namespace UnityEngine.Experimental.Networking
{
    // As in Unity 5.x: `error`/`isError` report system errors (no connection); an HTTP error status is not one.
    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        readonly WWWForm form;
        Transfer transfer;

        UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, formData); }

        public AsyncOperation Send()
        {
            // Calling Send again returns a new operation over the same transfer instead of
            // starting another. Unity throws an InvalidOperationException when a request that was
            // already sent is sent again.
            if (transfer == null) transfer = new Transfer(url, form.Content);
            return new AsyncOperation(() => transfer.isDone);
        }

        bool done { get { return transfer != null && transfer.isDone; } }
        public string error { get { return done ? transfer.error : null; } }
        public bool isError { get { return error != null; } }
        /// <summary>
        /// Each read makes a new handler, holding the whole body once the transfer is done and
        /// nothing before. In Unity, downloadHandler is one object kept by the request, and its
        /// data fills in as the download runs.
        /// </summary>
        public DownloadHandler downloadHandler { get { return new DownloadHandler(done ? transfer.data : new byte[0]); } }

        public void Dispose() { if (transfer != null && !transfer.isDone) transfer.Abort(); }
    }

    public class DownloadHandler
    {
        readonly byte[] data;
        internal DownloadHandler(byte[] data) { this.data = data; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }
}
