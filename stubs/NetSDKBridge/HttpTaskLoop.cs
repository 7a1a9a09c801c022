// Stands in for the maker's native net library: its HTTP task loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// An HTTP loop over <see cref="HttpClient"/>. Tasks are sent one at a time in order, immediate
/// ones ahead of the rest; each answer is a received task whose hand-over calls the task's
/// callback on the game's thread. Tasks posted before RunTaskLoop wait for it.
/// </summary>
internal sealed class HttpTaskLoop : TaskLoop
{
    /// <summary>How long one request may take before it is answered with status 0.</summary>
    private const int RequestTimeoutSeconds = 30;

    private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

    private sealed class HttpTask
    {
        internal string Id;
        internal string Url;
        internal byte[] Body;
        internal List<KeyValuePair<string, string>> Headers;
        internal HttpCallback Callback;
    }

    private readonly object _sync = new object();
    private readonly LinkedList<HttpTask> _pending = new LinkedList<HttpTask>();
    private readonly Dictionary<EHttpType, List<KeyValuePair<string, string>>> _headers = new Dictionary<EHttpType, List<KeyValuePair<string, string>>>();
    private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
    private CancellationTokenSource _cts;
    private int _nextId;

    internal HttpTaskLoop(string name)
        : base(name)
    {
    }

    internal void AddHeader(EHttpType type, string header, string value)
    {
        lock (_sync)
        {
            if (!_headers.TryGetValue(type, out List<KeyValuePair<string, string>> list))
            {
                list = new List<KeyValuePair<string, string>>();
                _headers[type] = list;
            }
            list.Add(new KeyValuePair<string, string>(header, value));
        }
    }

    internal void ClearHeaders(EHttpType type)
    {
        lock (_sync)
        {
            _headers.Remove(type);
        }
    }

    /// <summary>Queues a POST with the headers of its kind as they are now; returns the task id.</summary>
    internal string Post(EHttpType type, string url, byte[] body, HttpCallback callback, bool immediate)
    {
        lock (_sync)
        {
            _headers.TryGetValue(type, out List<KeyValuePair<string, string>> headers);
            HttpTask task = new HttpTask
            {
                Id = Name + "#" + (++_nextId),
                Url = url,
                Body = body ?? Array.Empty<byte>(),
                Headers = headers == null ? new List<KeyValuePair<string, string>>() : new List<KeyValuePair<string, string>>(headers),
                Callback = callback,
            };
            if (immediate)
            {
                _pending.AddFirst(task);
            }
            else
            {
                _pending.AddLast(task);
            }
            _signal.Release();
            return task.Id;
        }
    }

    internal override void Run()
    {
        CancellationTokenSource cts;
        lock (_sync)
        {
            if (_cts != null)
            {
                return;
            }
            _cts = new CancellationTokenSource();
            cts = _cts;
        }
        _ = Task.Run(() => WorkAsync(cts.Token));
    }

    /// <summary>Stops sending: the request under way is cancelled and queued tasks are dropped.</summary>
    internal override void Quit()
    {
        CancellationTokenSource cts;
        lock (_sync)
        {
            cts = _cts;
            _cts = null;
            _pending.Clear();
        }
        cts?.Cancel();
    }

    internal override void Shutdown()
    {
        Quit();
    }

    private async Task WorkAsync(CancellationToken token)
    {
        try
        {
            while (true)
            {
                await _signal.WaitAsync(token).ConfigureAwait(false);
                HttpTask task;
                lock (_sync)
                {
                    if (_pending.Count == 0)
                    {
                        continue;
                    }
                    task = _pending.First.Value;
                    _pending.RemoveFirst();
                }
                int status = 0;
                byte[] answer = Array.Empty<byte>();
                using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    timeout.CancelAfter(TimeSpan.FromSeconds(RequestTimeoutSeconds));
                    try
                    {
                        using HttpRequestMessage request = BuildRequest(task);
                        using HttpResponseMessage response = await Client.SendAsync(request, timeout.Token).ConfigureAwait(false);
                        status = (int)response.StatusCode;
                        answer = await response.Content.ReadAsByteArrayAsync(timeout.Token).ConfigureAwait(false);
                    }
                    catch (Exception) when (!token.IsCancellationRequested)
                    {
                        // No answer: reported as status 0.
                    }
                }
                token.ThrowIfCancellationRequested();
                int code = status;
                byte[] body = answer;
                EnqueueRecv(() => task.Callback?.Invoke(task.Id, code, body));
            }
        }
        catch (OperationCanceledException)
        {
            // Quit.
        }
    }

    /// <summary>
    /// The POST: headers go on the request, or on the body for content headers; with no
    /// Content-Type added the body is sent as application/x-www-form-urlencoded.
    /// </summary>
    private static HttpRequestMessage BuildRequest(HttpTask task)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, task.Url);
        ByteArrayContent content = new ByteArrayContent(task.Body);
        content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
        request.Content = content;
        bool agent = false;
        foreach (KeyValuePair<string, string> header in task.Headers)
        {
            agent |= string.Equals(header.Key, "User-Agent", StringComparison.OrdinalIgnoreCase);
            if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
            {
                content.Headers.Remove(header.Key);
                content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
        string userAgent = NetCore.UserAgent;
        if (!agent && userAgent != null)
        {
            request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
        }
        return request;
    }
}
