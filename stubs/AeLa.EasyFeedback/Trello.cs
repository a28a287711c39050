// Stand-in for AeLa.EasyFeedback.APIs (Easy Feedback's Trello client and its Card, Label, List data): AddCard and
// AddAttachmentAsync POST to the ServerUrl of the EFConfig holding the token, as coroutines that end when the request
// does; without an address they fail as an unreachable server would (callback false, UploadError set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace AeLa.EasyFeedback.APIs
{
    [Serializable]
    public class Label
    {
        public string id;
        public string name;
        public string color;
    }

    [Serializable]
    public class List
    {
        public string id;
        public string name;
    }

    [Serializable]
    public class Card
    {
        public string id;
        public string name;
    }

    public class Trello
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly string _token;
        private readonly string _server;

        public Trello(string token)
        {
            _token = token;
            // Unlike Easy Feedback's client, which sends to Trello's web API, this one takes its
            // address from the most recently created EFConfig with the same token. With no match
            // the address is null, so every request fails.
            _server = EFConfig.Instances.LastOrDefault(c => c.Token == token)?.ServerUrl;
        }

        public Card LastAddCardResponse { get; private set; }
        public bool UploadError { get; private set; }
        public Exception UploadException { get; private set; }
        public string ErrorMessage { get; private set; } = "";

        public IEnumerator AddCard(string name, string description, List<Label> labels, string listId, Action<bool> callback, byte[] screenshot = null)
        {
            LastAddCardResponse = null;
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(name ?? ""), "name" },
                { new StringContent(description ?? ""), "desc" },
                { new StringContent(listId ?? ""), "idList" },
                { new StringContent(string.Join(",", (labels ?? new List<Label>()).Select(l => l.id))), "idLabels" },
                { new StringContent(_token ?? ""), "token" }
            };
            if (screenshot != null)
            {
                form.Add(new ByteArrayContent(screenshot), "fileSource", "screenshot.png");
            }
            Task<string> request = Post("/1/cards", form);
            while (!request.IsCompleted)
            {
                yield return null;
            }
            if (Finish(request))
            {
                LastAddCardResponse = JsonSerializer.Deserialize<Card>(request.Result, new JsonSerializerOptions { IncludeFields = true });
            }
            callback?.Invoke(!UploadError);
        }

        public IEnumerator AddAttachmentAsync(string cardId, Action<bool> callback, byte[] file = null, string url = null, string name = null, string mimeType = null)
        {
            MultipartFormDataContent form = new MultipartFormDataContent
            {
                { new StringContent(name ?? ""), "name" },
                { new StringContent(_token ?? ""), "token" }
            };
            if (file != null)
            {
                form.Add(new ByteArrayContent(file), "file", name ?? "attachment");
            }
            if (url != null)
            {
                form.Add(new StringContent(url), "url");
            }
            Task<string> request = Post("/1/cards/" + cardId + "/attachments", form);
            while (!request.IsCompleted)
            {
                yield return null;
            }
            Finish(request);
            callback?.Invoke(!UploadError);
        }

        private async Task<string> Post(string path, HttpContent content)
        {
            if (string.IsNullOrEmpty(_server))
            {
                throw new HttpRequestException("Cannot connect to destination host");
            }
            HttpResponseMessage response = await Http.PostAsync(_server.TrimEnd('/') + path, content).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + body);
            }
            return body;
        }

        private bool Finish(Task<string> request)
        {
            UploadError = !request.IsCompletedSuccessfully;
            UploadException = request.Exception?.GetBaseException();
            ErrorMessage = UploadException?.Message ?? "";
            return !UploadError;
        }
    }
}
