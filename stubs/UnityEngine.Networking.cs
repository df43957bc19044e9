// Stand-in for the Unity engine's web requests (UnityEngine.Networking), a real GET through HttpClient,
// and for its video player (UnityEngine.Video), which belongs to the renderer and only keeps what it was told.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        string url;
        public Result result;
        public string error;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public AsyncOperation SendWebRequest() => new AsyncOperation(Task.Run(Send));

        async Task Send()
        {
            try
            {
                using var response = await client.GetAsync(url);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Component
    {
        public string url;
        public bool isPrepared;
        public bool isPlaying;

        public void Prepare() => isPrepared = true;

        public void Play() => isPlaying = true;
    }
}
