/*
 * Stand-in for Unity's web requests. SendWebRequest does the whole request at once: a file:// URL
 * reads the file, an http(s) URL is fetched for real, and the download handler takes the body,
 * that of an error status too, as Unity's handlers do.
 * A missing file or a failed fetch ends with a result other than Success and an error text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient http = new HttpClient();
        readonly string url;

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public AsyncOperation SendWebRequest()
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    error = downloadHandler.Receive(File.ReadAllBytes(uri.LocalPath));
                }
                else
                {
                    HttpResponseMessage response = http.GetAsync(uri).Result;
                    error = downloadHandler.Receive(response.Content.ReadAsByteArrayAsync().Result);
                    if (!response.IsSuccessStatusCode)
                    {
                        result = Result.ProtocolError;
                        error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                        return new AsyncOperation();
                    }
                }
                result = error == null ? Result.Success : Result.DataProcessingError;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.GetBaseException().Message;
            }
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        /// <summary>
        /// Takes the received body; returns an error text when it can't be used.
        /// </summary>
        internal virtual string Receive(byte[] body) => null;
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;

        public DownloadHandlerFile(string path) => this.path = path;

        internal override string Receive(byte[] body)
        {
            File.WriteAllBytes(path, body);
            return null;
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;

        /// <summary>
        /// Decodes WAV only: the clip's length is the data chunk's size over the fmt chunk's byte rate.
        /// </summary>
        internal override string Receive(byte[] body)
        {
            if (body.Length >= 12 && Encoding.ASCII.GetString(body, 0, 4) == "RIFF" && Encoding.ASCII.GetString(body, 8, 4) == "WAVE")
            {
                int byteRate = 0;
                for (int i = 12; i + 8 <= body.Length; i += 8 + BitConverter.ToInt32(body, i + 4))
                {
                    string chunk = Encoding.ASCII.GetString(body, i, 4);
                    if (chunk == "fmt " && i + 20 <= body.Length)
                        byteRate = BitConverter.ToInt32(body, i + 16);
                    else if (chunk == "data" && byteRate > 0)
                    {
                        clip = new AudioClip { length = (float)BitConverter.ToInt32(body, i + 4) / byteRate };
                        return null;
                    }
                }
            }
            return "Failed to decode audio: not a WAV file";
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
    }
}
