/*
 * Loads sound clips from a "sounds" folder under the game's data path, downloading a missing file
 * from a base URL first, and caches decoded clips by file name. The public methods are static, but
 * coroutines need a MonoBehaviour, so a persistent AudioPlayer object is found or created to run
 * them. Callers always get the clip through a callback, either at once from the cache or on a
 * later frame, and a failed load passes null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Pelrotro.Components
{
    public class AudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the file name exactly as passed in, so "a.mp3" and "A.MP3" are separate
        /// entries. Only successful loads are stored.
        /// </summary>
        private static readonly Dictionary<string, AudioClip> audioFilePool = new Dictionary<string, AudioClip>();

        /// <summary>
        /// Expects the extension without its dot. Any other extension, including an empty one, is
        /// requested as WAV.
        /// </summary>
        public static AudioType GetAudioType(string extension)
        {
            switch (extension.ToLower())
            {
                case "mp3": return AudioType.MPEG;
                case "wav": return AudioType.WAV;
                case "ogg": return AudioType.OGGVORBIS;
                case "aiff": return AudioType.AIFF;
                default: return AudioType.WAV;
            }
        }

        public static string GetFileExtension(string fileName)
        {
            // "Song.MP3" gives "mp3", and a name with no extension gives an empty string.
            return Path.GetExtension(fileName)?.ToLower().TrimStart('.') ?? string.Empty;
        }

        /// <summary>
        /// The folder is created on first use so that downloads have somewhere to write and loads
        /// have somewhere to read.
        /// </summary>
        public static string GetSoundsDirectory()
        {
            string directoryPath = Path.Combine(Application.dataPath, "sounds");

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            return directoryPath;
        }

        public static void LoadSoundFromFile(string fileName, Action<AudioClip> callback)
        {
            // A cached clip reaches the callback synchronously, before this method returns.
            if (audioFilePool.ContainsKey(fileName))
            {
                callback(audioFilePool[fileName]);
                return;
            }

            string path = Path.Combine(GetSoundsDirectory(), fileName).Replace("\\", "/");
            string url = "file://" + path;
            var instance = GetOrCreateInstance();

            instance.StartCoroutine(LoadAudioClipCoroutine(url, GetAudioType(GetFileExtension(fileName)), fileName, callback));
        }

        /// <summary>
        /// resourcePath is joined to fileName by plain concatenation, so it must end with its own
        /// separator, e.g. a base ending in "/" followed by "beep.wav". A file that already exists
        /// on disk is never downloaded again.
        /// </summary>
        public static void LoadSoundFromURL(string resourcePath, string fileName, Action<AudioClip> callback)
        {
            string filePath = Path.Combine(GetSoundsDirectory(), fileName);

            if (!File.Exists(filePath))
            {
                var instance = GetOrCreateInstance();
                // The load from disk runs after the download whether or not the download
                // succeeded. A failed download leaves no file, so it ends in the load's error path
                // and a null clip, and a later call downloads again.
                instance.StartCoroutine(DownloadFileCoroutine(
                    resourcePath + fileName,
                    filePath,
                    () => LoadSoundFromFile(fileName, callback)
                ));
            }
            else
            {
                LoadSoundFromFile(fileName, callback);
            }
        }

        private static IEnumerator LoadAudioClipCoroutine(string url, AudioType audioType, string fileName, Action<AudioClip> callback)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Error loading audio file '{fileName}': {request.error}");
                    callback(null);
                    yield break;
                }

                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                // The clip is cached before the callback runs, so a second request made from
                // inside the callback is served from the cache.
                audioFilePool[fileName] = clip;
                callback(clip);
            }
        }

        /// <summary>
        /// onComplete runs on both success and failure, so the chained load always happens and the
        /// caller always gets its callback.
        /// </summary>
        private static IEnumerator DownloadFileCoroutine(string url, string filePath, Action onComplete)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.downloadHandler = new DownloadHandlerFile(filePath);
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Failed to download file from {url}: {request.error}");
                    // An error body or a partial file would pass for the sound on later calls.
                    File.Delete(filePath);
                }
                else
                {
                    Debug.Log($"File downloaded successfully: {filePath}");
                }

                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Looks the runner up by name on every call. DontDestroyOnLoad keeps it alive across scene
        /// loads so running coroutines are not cut off.
        /// </summary>
        private static AudioPlayer GetOrCreateInstance()
        {
            GameObject obj = GameObject.Find("AudioPlayer");
            if (obj == null)
            {
                obj = new GameObject("AudioPlayer");
                DontDestroyOnLoad(obj);
                obj.AddComponent<AudioPlayer>();
            }
            return obj.GetComponent<AudioPlayer>();
        }
    }
}
