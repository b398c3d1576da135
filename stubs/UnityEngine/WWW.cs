// Stand-in for Unity's UnityEngine.WWW: a real HTTP GET (HttpClient) started by the constructor,
// yieldable from a coroutine (keepWaiting until isDone).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private string body = "";
        private byte[] data = Array.Empty<byte>();
        private string failure;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Fetch(url));
        }

        public string url { get; }
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : 0f; } }
        /// <summary>The body as text (empty until done).</summary>
        public string text { get { return done ? body : ""; } }
        public byte[] bytes { get { return done ? data : Array.Empty<byte>(); } }
        /// <summary>Null when the request succeeded; otherwise e.g. "404 Not Found" or the failure message.</summary>
        public string error { get { return done ? failure : null; } }
        public override bool keepWaiting { get { return !done; } }

        private async Task Fetch(string address)
        {
            try
            {
                using (HttpResponseMessage response = await Client.GetAsync(address, cancel.Token))
                {
                    data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    body = System.Text.Encoding.UTF8.GetString(data);
                    if (!response.IsSuccessStatusCode)
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) { failure = "Request aborted"; }
            catch (Exception e) { failure = e.Message; }
            finally { done = true; }
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }
}
