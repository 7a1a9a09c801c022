// Stand-in for the engine's web requests: UnityWebRequest with its upload and download handlers,
// and the WWW and WWWForm helpers. Requests are real HTTP calls made with HttpClient; a request
// finishes on the engine's frame after its answer has come in, as in the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One HTTP call. SendWebRequest starts it; the frame after its answer arrives fills in the
    /// response code, error, headers and downloaded bytes and marks the operation done. An HTTP
    /// status of 400 or more is an error as well as a failed connection, as in the engine.
    /// </summary>
    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> running = new List<UnityWebRequest>();

        readonly string url;
        readonly string method;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        Task<Answer> call;
        UnityWebRequestAsyncOperation operation;

        /// <summary>
        /// What came back: status (0 when no connection was made), headers, body, error text.
        /// </summary>
        sealed class Answer
        {
            public long code;
            public string error;
            public Dictionary<string, string> headers;
            public byte[] body;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        /// <summary>
        /// The answer's headers; null until the request is done.
        /// </summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            call = Call();
            running.Add(this);
            return operation;
        }

        async Task<Answer> Call()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.payload);
            }
            foreach (var header in requestHeaders)
            {
                // Body headers go on the content; they are dropped when there is no body.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
                {
                    var answer = new Answer { code = (long)response.StatusCode, headers = new Dictionary<string, string>() };
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        answer.headers[header.Key] = string.Join(", ", header.Value);
                    }
                    answer.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (answer.code >= 400)
                    {
                        answer.error = "HTTP/1.1 " + answer.code + " " + response.ReasonPhrase;
                    }
                    return answer;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException)
            {
                return new Answer { error = "Cannot connect to destination host" };
            }
        }

        /// <summary>
        /// The frame's step: every request whose answer has arrived is filled in and done.
        /// </summary>
        internal static void FinishAnswered()
        {
            foreach (UnityWebRequest request in running.Where(r => r.call.IsCompleted).ToArray())
            {
                running.Remove(request);
                Answer answer = request.call.Result;
                request.responseCode = answer.code;
                request.error = answer.error;
                request.responseHeaders = answer.headers ?? new Dictionary<string, string>();
                if (request.downloadHandler != null)
                {
                    request.downloadHandler.received = answer.body;
                }
                request.operation.Complete();
            }
        }

        /// <summary>
        /// Forgets the requests under way, as a fresh start; their answers are never delivered.
        /// </summary>
        internal static void Forget()
        {
            running.Clear();
        }
    }

    /// <summary>
    /// The operation SendWebRequest returns; a coroutine yielding it waits until the request is done.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    /// <summary>
    /// Receives a request's answer body.
    /// </summary>
    public abstract class DownloadHandler
    {
        internal byte[] received;

        /// <summary>
        /// The bytes downloaded; null when nothing came back.
        /// </summary>
        public byte[] data => received;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>
    /// Supplies a request's body.
    /// </summary>
    public abstract class UploadHandler
    {
        internal byte[] payload;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }
}

namespace UnityEngine
{
    public static class WWW
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        /// <summary>
        /// Escapes text for a URL as the engine does: UTF-8 bytes, a space as '+', and control,
        /// non-ASCII and reserved bytes as '%' with two lower-case hex digits ("/" gives "%2f").
        /// </summary>
        public static string EscapeURL(string s)
        {
            var text = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                {
                    text.Append('+');
                }
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
                {
                    text.Append('%').Append(b.ToString("x2"));
                }
                else
                {
                    text.Append((char)b);
                }
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Form fields for a POST. With binary data added, the body is multipart/form-data (a text part
    /// per field, a file part per binary with the file name "&lt;field&gt;.dat"); with fields only,
    /// it is URL-encoded.
    /// </summary>
    public class WWWForm
    {
        readonly List<(string name, string fileName, string type, byte[] bytes)> parts = new List<(string, string, string, byte[])>();
        readonly string boundary = RandomNumberGenerator.GetString("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz", 40);
        bool containsFiles;

        public void AddField(string fieldName, string value)
        {
            parts.Add((fieldName, null, "text/plain; charset=\"utf-8\"", Encoding.UTF8.GetBytes(value)));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            containsFiles = true;
            parts.Add((fieldName, fieldName + ".dat", "application/octet-stream", contents));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (!containsFiles)
                {
                    return Encoding.UTF8.GetBytes(string.Join("&", parts.Select(p => WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(p.bytes)))));
                }
                var body = new MemoryStream();
                void Write(string text) => body.Write(Encoding.UTF8.GetBytes(text));
                foreach (var part in parts)
                {
                    Write("--" + boundary + "\r\nContent-Type: " + part.type + "\r\nContent-disposition: form-data; name=\"" + part.name + "\"");
                    if (part.fileName != null)
                    {
                        Write("; filename=\"" + part.fileName + "\"");
                    }
                    Write("\r\n\r\n");
                    body.Write(part.bytes);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
