// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking): only the members the
// scripts call. The request is made for real with HttpClient, which honours the http_proxy setting.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        readonly HttpRequestMessage request;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        UnityWebRequest(HttpRequestMessage request)
        {
            this.request = request;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new FormUrlEncodedContent(formData.fields);
            return new UnityWebRequest(request);
        }

        // The request runs to its end here; what it gives back is only yielded.
        public object SendWebRequest()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = client.Send(request);
                    downloadHandler.text = response.Content.ReadAsStringAsync().Result;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (result == Result.ProtocolError) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
            }
            // Unity returns a UnityWebRequestAsyncOperation here, which a coroutine waits on until
            // the request is done; this stub returns null, so yielding it only waits one frame,
            // after the request has already finished.
            return null;
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
