// Stand-in for the Unity engine's WWW and WWWForm. A WWW starts at once and completes in the
// background; http(s) goes through one HttpClient that takes the system's default proxy, file://
// reads a local file, and a URL it cannot serve completes with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<Tuple<string, byte[], string>> files = new List<Tuple<string, byte[], string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { files.Add(Tuple.Create(fieldName, contents, fileName)); }

        internal HttpContent Content()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields);
            MultipartFormDataContent multi = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in fields) multi.Add(new StringContent(f.Value), f.Key);
            foreach (Tuple<string, byte[], string> f in files) multi.Add(new ByteArrayContent(f.Item2), f.Item1, f.Item3);
            return multi;
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        static readonly List<WWW> pending = new List<WWW>();
        readonly Task task;
        readonly DateTime started = DateTime.UtcNow;
        readonly string url;
        volatile bool completed;
        bool seen, done;
        byte[] data = new byte[0];
        string failure;
        long received, total;

        public WWW(string url) : this(url, null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            if (url.StartsWith("file://")) ReadFile(url.Substring(7));
            else if (url.StartsWith("jar:file://" + Application.dataPath + "!/assets/"))
                ReadFile(Application.streamingAssetsPath + "/" + url.Substring(("jar:file://" + Application.dataPath + "!/assets/").Length));
            else if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                lock (pending) pending.Add(this);
                task = Task.Run(() => Fetch(form));
            }
            else Finish(null, "unsupported URL");
            done = completed && task == null;
        }

        void ReadFile(string path)
        {
            try { Finish(File.ReadAllBytes(path), null); }
            catch (Exception e) { Finish(null, e.Message); }
        }

        async Task Fetch(WWWForm form)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = form.Content();
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    total = response.Content.Headers.ContentLength ?? 0;
                    MemoryStream ms = new MemoryStream();
                    using (Stream s = await response.Content.ReadAsStreamAsync())
                    {
                        byte[] buffer = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    int code = (int)response.StatusCode;
                    Finish(ms.ToArray(), code >= 200 && code < 300 ? null : code + " " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
            }
        }

        void Finish(byte[] bytes, string error)
        {
            data = bytes ?? new byte[0];
            failure = error;
            completed = true;
        }

        /// <summary>As in Unity, a request that completed in the background shows progress 1 for a frame
        /// and is seen as done on the main thread from the next frame on.</summary>
        internal static void Poll()
        {
            lock (pending)
            {
                foreach (WWW w in pending.FindAll(x => x.seen)) w.done = true;
                pending.RemoveAll(x => x.done);
                foreach (WWW w in pending.FindAll(x => x.completed)) w.seen = true;
            }
        }

        /// <summary>On the stepped clock a frame waits (a short while at most) for requests in flight,
        /// so that a reply counts as arriving at once rather than after an arbitrary number of frames.</summary>
        internal static void Settle()
        {
            WWW[] list;
            lock (pending) list = pending.ToArray();
            foreach (WWW w in list)
            {
                TimeSpan left = TimeSpan.FromSeconds(2) - (DateTime.UtcNow - w.started);
                if (left > TimeSpan.Zero) w.task.Wait(left);
            }
        }

        public bool isDone { get { return done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? data : null; } }
        public string text { get { return done ? Encoding.UTF8.GetString(data) : string.Empty; } }
        public float progress
        {
            get
            {
                if (done || completed) return 1f;
                long t = Interlocked.Read(ref total);
                return t > 0 ? (float)Interlocked.Read(ref received) / t : 0f;
            }
        }

        public Texture2D texture { get { return Texture2D.FromPng(bytes); } }

        public AudioClip GetAudioClip() { return AudioClip.FromMp3(bytes, url); }

        /// <summary>
        /// Does nothing, unlike Unity, which aborts a request still in flight. Here the fetch goes
        /// on, and the object stays in the pending list until Poll has seen it complete.
        /// </summary>
        public void Dispose() { }
    }
}
