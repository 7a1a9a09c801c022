/*
 * Runs real HTTP round trips from the game's request helper to an HttpListener, with the test
 * thread pumping frames until the callback fires. The constructor starts the listener and a
 * Backend aimed at it. Send issues a request and lets a handler reply. The tests check gzip in
 * both directions, the request-hash header, and how failures are reported.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's HTTP calls (HttpHelper sending a WebRequest over WebRequestUnityEx) against a
/// listener on 127.0.0.1, answered through frames.
/// </summary>
public class WebTests : EngineTest
{
    readonly HttpListener listener = new HttpListener();
    readonly string url;

    public WebTests()
    {
        // A TcpListener on port 0 borrows a free port number and releases it at once, so that
        // HttpListener can bind that prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        // The backend that signs the requests, pointed at the listener before it wakes.
        var go = new GameObject("Backend");
        go.SetActive(false);
        go.AddComponent<Backend>().ServerUrl = url;
        go.SetActive(true);
    }

    public override void Dispose()
    {
        listener.Close();
        base.Dispose();
    }

    /// <summary>
    /// Sends a request, lets answer serve it, and runs frames until the callback; counts them.
    /// </summary>
    WebRequest Send(byte[] body, System.Action<HttpListenerContext> answer, out int frames)
    {
        WebRequest done = null;
        HttpHelper.Instance.Request(url + "data", body, null, r => done = r);
        if (answer != null)
        {
            // The reply is served on a continuation thread while this thread keeps running frames.
            // With a null answer no context is taken, so the request gets no reply from the test.
            listener.GetContextAsync().ContinueWith(t => answer(t.Result));
        }
        frames = 0;
        var clock = Stopwatch.StartNew();
        while (done == null)
        {
            // Ten seconds without a callback fails the test instead of hanging it.
            Assert.True(clock.Elapsed.TotalSeconds < 10, "no callback");
            Frames(1);
            frames++;
            // The short sleep gives the network and continuation threads time between frames. The
            // frames value therefore counts loop passes, not time.
            Thread.Sleep(1);
        }
        return done;
    }

    [Fact]
    public void PostIsSignedOverThePlainBodyGzippedAndItsGzippedAnswerReachesTheCallback()
    {
        string body = null, login = null;
        WebRequest request = Send(Encoding.UTF8.GetBytes("{\"a\":1}"), c =>
        {
            using (var gzip = new GZipStream(c.Request.InputStream, CompressionMode.Decompress))
            {
                body = new StreamReader(gzip).ReadToEnd();
            }
            login = c.Request.Headers["login"];
            c.Response.AddHeader("Content-Encoding", "gzip");
            c.Response.OutputStream.Write(Utils.CompressGzip(Encoding.UTF8.GetBytes("{\"status\":\"ok\"}")));
            c.Response.Close();
        }, out int frames);

        Assert.Equal("{\"a\":1}", body);
        // The login header holds JSON whose request_hash is the MD5 of the plain body, so the hash
        // covers the text before compression.
        Assert.Equal(Utils.MD5("{\"a\":1}"), login.ToJson().GetString("request_hash"));
        Assert.True(request.Success);
        Assert.Equal(200, request.HttpStatus);
        Assert.Equal("{\"status\":\"ok\"}", request.ResponseText);
        // More than one frame shows the reply reached the callback only after Request returned,
        // not inside the call.
        Assert.True(frames > 1);
    }

    [Fact]
    public void AnHttpErrorOrARefusedConnectionIsReportedAsFailed()
    {
        WebRequest missing = Send(null, c =>
        {
            c.Response.StatusCode = 404;
            c.Response.Close();
        }, out _);
        Assert.False(missing.Success);
        Assert.Equal(404, missing.HttpStatus);

        // Once the listener is stopped nothing accepts the connection. The request must then fail
        // with status 0 and no response text.
        listener.Stop();
        WebRequest refused = Send(null, null, out _);
        Assert.False(refused.Success);
        Assert.Equal(0, refused.HttpStatus);
        Assert.Null(refused.ResponseText);
    }
}
