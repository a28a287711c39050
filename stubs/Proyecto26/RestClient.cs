// Stand-in for Proyecto26.RestClient and RequestHelper (RestClient for Unity): Get<T> sends a real HTTP GET with HttpClient
// and deserializes the JSON body (System.Text.Json, fields included). The promise settles on the game's thread: the
// frame loop calls RestClient.Tick() each frame to run the callbacks of finished requests.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using RSG;
using UnityEngine;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }
        public bool EnableDebug { get; set; }
    }

    public class RequestException : Exception
    {
        public RequestException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public static class RestClient
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly ConcurrentQueue<Action> Finished = new ConcurrentQueue<Action>();

        public static IPromise<T> Get<T>(RequestHelper options)
        {
            Promise<T> promise = new Promise<T>();
            Send<T>(options, promise);
            return promise;
        }

        public static void Tick()
        {
            while (Finished.TryDequeue(out Action settle))
            {
                settle();
            }
        }

        private static async void Send<T>(RequestHelper options, Promise<T> promise)
        {
            try
            {
                string body = await Http.GetStringAsync(options.Uri).ConfigureAwait(false);
                if (options.EnableDebug)
                {
                    Finished.Enqueue(() => Debug.Log("RestClient GET " + options.Uri + ": " + body));
                }
                T value = JsonSerializer.Deserialize<T>(body, new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
                Finished.Enqueue(() => promise.Resolve(value));
            }
            catch (Exception e)
            {
                RequestException error = new RequestException(e.Message, e);
                Finished.Enqueue(() => promise.Reject(error));
            }
        }
    }
}
