// Stand-in for Unity's UnityEngine.WWW: a real HTTP GET (HttpClient) started by the constructor,
// yieldable from a coroutine (keepWaiting until isDone).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private volatile bool done;
        private string body = "";
        private string failure;

        public WWW(string url)
        {
            Task.Run(() => Fetch(url));
        }

        /// <summary>The body as text (empty until done).</summary>
        public string text { get { return done ? body : ""; } }
        /// <summary>Null when the request succeeded; otherwise e.g. "404 Not Found" or the failure message.</summary>
        public string error { get { return done ? failure : null; } }
        public override bool keepWaiting { get { return !done; } }

        private async Task Fetch(string address)
        {
            try
            {
                using (HttpResponseMessage response = await Client.GetAsync(address))
                {
                    body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e) { failure = e.Message; }
            finally { done = true; }
        }
    }
}
