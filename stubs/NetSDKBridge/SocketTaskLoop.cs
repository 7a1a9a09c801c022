// Stands in for the maker's native net library: the link state machine its WebSocket and UDP loops share.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

/// <summary>
/// A loop that keeps one link open. A run connects (with retries), then receives, sends what is
/// posted and sends the heartbeat until the link ends; a broken link is reconnected as often as
/// the reconnect count allows. Every change is queued as a callback for the game's thread.
/// </summary>
internal abstract class SocketTaskLoop : TaskLoop
{
    /// <summary>Pause between two connect attempts.</summary>
    private const int RetryDelayMs = 1000;

    /// <summary>How long an orderly close may wait for the peer's close frame.</summary>
    private const int CloseGraceMs = 2000;

    private enum Phase
    {
        Connecting,
        Open,
        Reconnecting,
        Closed,
    }

    private enum StopKind
    {
        Self,
        Pause,
        Background,
        Silent,
    }

    private enum EndKind
    {
        PeerClosed,
        Timeout,
        Error,
        Stopped,
    }

    /// <summary>How a link ended.</summary>
    private readonly struct End
    {
        internal End(EndKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        internal readonly EndKind Kind;
        internal readonly string Text;
    }

    /// <summary>One message for the sender; Close asks for an orderly close instead.</summary>
    protected sealed class Outgoing
    {
        internal static readonly Outgoing Close = new Outgoing(null, true);

        internal Outgoing(byte[] data, bool binary)
        {
            Data = data;
            Binary = binary;
        }

        internal readonly byte[] Data;
        internal readonly bool Binary;
    }

    /// <summary>One connected transport (a WebSocket or a UDP socket).</summary>
    protected abstract class Link : IDisposable
    {
        /// <summary>One whole message, or null when the peer closed in order.</summary>
        internal abstract Task<byte[]> ReceiveAsync(CancellationToken token);

        internal abstract Task SendAsync(Outgoing message, CancellationToken token);

        /// <summary>Starts an orderly close; false when the transport has none.</summary>
        internal abstract Task<bool> CloseAsync(CancellationToken token);

        public abstract void Dispose();
    }

    /// <summary>One run, from RunTaskLoop to its end; the counters are those of its current link.</summary>
    private sealed class Session
    {
        internal readonly CancellationTokenSource Cts = new CancellationTokenSource();
        internal Phase Phase = Phase.Connecting;
        internal bool Stopped;
        internal Channel<Outgoing> Out;
        internal long SentMsgs, SentBytes, RecvMsgs, RecvBytes;
    }

    private readonly object _sync = new object();
    private Session _session;
    private bool _pausedOut;

    protected SocketTaskLoop(string name)
        : base(name)
    {
    }

    internal volatile bool StopOnPause;
    internal volatile bool RunOnResume;
    internal volatile int ConnectTimeoutSeconds = 10;

    /// <summary>Seconds without any received message after which the link counts as lost; 0 for none.</summary>
    internal volatile int IdleTimeoutSeconds;

    /// <summary>Seconds between heartbeats while open; 0 for none.</summary>
    internal volatile int HeartBeatSeconds;
    internal volatile byte[] HeartBeatData;

    protected abstract int ReconnectCount { get; }

    /// <summary>Where the loop connects, for the statistics row.</summary>
    protected abstract string Address { get; }

    protected abstract string StatTable { get; }

    /// <summary>Whether a link lost by the idle timeout is reconnected.</summary>
    protected virtual bool RetryOnTimeout => true;

    protected abstract Task<Link> ConnectAsync(CancellationToken token);

    protected abstract bool HasListener { get; }

    /// <summary>Builds the receive task through the listener, on the receive thread.</summary>
    protected abstract ISocketRecvData Split(byte[] content);

    protected abstract void CbReceive(ISocketRecvData data);
    protected abstract void CbOpened();
    protected abstract void CbReconnected();
    protected abstract void CbConnectError();
    protected abstract void CbConnectCancel();
    protected abstract void CbClosedBySelf();
    protected abstract void CbClosedByPause();
    protected abstract void CbClosedByBackground();
    protected abstract void CbClosedByTimeout();
    protected abstract void CbClosedByElse(string reason);
    protected abstract bool CbPreTryReconnect(string reason, int reconnectCount);

    /// <summary>Starts a run; a run still going is stopped first without callbacks.</summary>
    internal override void Run()
    {
        Session session = new Session();
        Session old;
        lock (_sync)
        {
            old = _session;
            if (old != null)
            {
                old.Stopped = true;
                old.Phase = Phase.Closed;
            }
            _session = session;
            _pausedOut = false;
        }
        old?.Cts.Cancel();
        _ = Task.Run(() => RunSessionAsync(session));
    }

    internal override void Quit()
    {
        Stop(StopKind.Self);
    }

    internal override void Shutdown()
    {
        Stop(StopKind.Silent);
    }

    /// <summary>Closes a running link for a pause (at once) or for the background (alive time passed).</summary>
    internal void StopForPause(bool background)
    {
        if (Stop(background ? StopKind.Background : StopKind.Pause))
        {
            lock (_sync)
            {
                _pausedOut = true;
            }
        }
    }

    /// <summary>Runs again a loop that a pause closed, if it is set to run on resume.</summary>
    internal void ResumeAfterPause()
    {
        bool run;
        lock (_sync)
        {
            run = _pausedOut && RunOnResume;
            _pausedOut = false;
        }
        if (run)
        {
            Run();
        }
    }

    /// <summary>Queues a message for the sender; dropped unless the link is open.</summary>
    internal void Post(byte[] data, bool binary)
    {
        lock (_sync)
        {
            Session session = _session;
            if (session != null && !session.Stopped && session.Phase == Phase.Open && data != null)
            {
                session.Out.Writer.TryWrite(new Outgoing(data, binary));
            }
        }
    }

    /// <summary>
    /// Ends the run with the callback its kind and phase call for: an orderly quit of an open
    /// link sends what is queued and a close frame first. True if the run was still going.
    /// </summary>
    private bool Stop(StopKind kind)
    {
        Session session;
        bool graceful;
        lock (_sync)
        {
            session = _session;
            if (session == null || session.Stopped)
            {
                return false;
            }
            bool active = session.Phase != Phase.Closed;
            bool open = session.Phase == Phase.Open;
            session.Stopped = true;
            session.Phase = Phase.Closed;
            if (active)
            {
                Action callback = kind switch
                {
                    StopKind.Self => open ? CbClosedBySelf : CbConnectCancel,
                    StopKind.Pause => CbClosedByPause,
                    StopKind.Background => CbClosedByBackground,
                    _ => null,
                };
                if (callback != null)
                {
                    Enqueue(callback);
                }
            }
            graceful = kind == StopKind.Self && open && session.Out.Writer.TryWrite(Outgoing.Close);
            if (!active)
            {
                return false;
            }
        }
        if (graceful)
        {
            session.Cts.CancelAfter(CloseGraceMs);
        }
        else
        {
            session.Cts.Cancel();
        }
        return true;
    }

    /// <summary>Queues a callback of this run unless the run was stopped; may end the run.</summary>
    private bool Emit(Session session, Action callback, bool recv = false, bool closes = false)
    {
        lock (_sync)
        {
            if (session.Stopped || session.Phase == Phase.Closed)
            {
                return false;
            }
            if (closes)
            {
                session.Phase = Phase.Closed;
            }
            if (recv)
            {
                EnqueueRecv(callback);
            }
            else
            {
                Enqueue(callback);
            }
            return true;
        }
    }

    private bool SetPhase(Session session, Phase phase, Action callback)
    {
        lock (_sync)
        {
            if (session.Stopped)
            {
                return false;
            }
            session.Phase = phase;
            if (phase == Phase.Open)
            {
                session.Out = Channel.CreateUnbounded<Outgoing>(new UnboundedChannelOptions { SingleReader = true });
            }
            if (callback != null)
            {
                Enqueue(callback);
            }
            return true;
        }
    }

    private async Task RunSessionAsync(Session session)
    {
        CancellationToken token = session.Cts.Token;
        try
        {
            Link link = await ConnectWithRetriesAsync(session).ConfigureAwait(false);
            if (link == null)
            {
                Emit(session, CbConnectError, closes: true);
                return;
            }
            if (!SetPhase(session, Phase.Open, CbOpened))
            {
                link.Dispose();
                return;
            }
            while (true)
            {
                End end = await RunLinkAsync(session, link).ConfigureAwait(false);
                if (end.Kind == EndKind.Stopped || session.Stopped)
                {
                    return;
                }
                if (end.Kind == EndKind.PeerClosed)
                {
                    Emit(session, CbClosedBySelf, closes: true);
                    return;
                }
                if (end.Kind == EndKind.Timeout && !RetryOnTimeout)
                {
                    Emit(session, CbClosedByTimeout, closes: true);
                    return;
                }
                if (!SetPhase(session, Phase.Reconnecting, null))
                {
                    return;
                }
                link = await ReconnectAsync(session, end.Text).ConfigureAwait(false);
                if (link == null)
                {
                    string reason = end.Text;
                    Emit(session, end.Kind == EndKind.Timeout ? CbClosedByTimeout : () => CbClosedByElse(reason), closes: true);
                    return;
                }
                if (!SetPhase(session, Phase.Open, CbReconnected))
                {
                    link.Dispose();
                    return;
                }
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Stopped: the stop already queued its callback.
        }
        catch (Exception e)
        {
            Emit(session, () => CbClosedByElse(e.Message), closes: true);
        }
    }

    /// <summary>The first connect: one attempt plus the reconnect count, no listener questions.</summary>
    private async Task<Link> ConnectWithRetriesAsync(Session session)
    {
        int retries = Math.Max(0, ReconnectCount);
        for (int attempt = 0; ; attempt++)
        {
            Link link = await TryConnectAsync(session).ConfigureAwait(false);
            if (link != null)
            {
                return link;
            }
            if (attempt >= retries)
            {
                return null;
            }
            await Task.Delay(RetryDelayMs, session.Cts.Token).ConfigureAwait(false);
        }
    }

    /// <summary>Reconnects after a break, asking the listener before each attempt.</summary>
    private async Task<Link> ReconnectAsync(Session session, string reason)
    {
        int retries = Math.Max(0, ReconnectCount);
        for (int attempt = 1; attempt <= retries; attempt++)
        {
            int count = attempt;
            if (!await AskAsync(session, () => CbPreTryReconnect(reason, count)).ConfigureAwait(false))
            {
                return null;
            }
            Link link = await TryConnectAsync(session).ConfigureAwait(false);
            if (link != null)
            {
                return link;
            }
            if (attempt < retries)
            {
                await Task.Delay(RetryDelayMs, session.Cts.Token).ConfigureAwait(false);
            }
        }
        return null;
    }

    /// <summary>One connect attempt bounded by the connect timeout; null when it fails.</summary>
    private async Task<Link> TryConnectAsync(Session session)
    {
        using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(session.Cts.Token);
        int seconds = ConnectTimeoutSeconds;
        if (seconds > 0)
        {
            attempt.CancelAfter(TimeSpan.FromSeconds(seconds));
        }
        try
        {
            return await ConnectAsync(attempt.Token).ConfigureAwait(false);
        }
        catch (Exception) when (!session.Cts.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>Asks the listener on the game's thread and waits for its answer.</summary>
    private async Task<bool> AskAsync(Session session, Func<bool> question)
    {
        TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        bool queued = Emit(session, () =>
        {
            try
            {
                answer.TrySetResult(question());
            }
            catch
            {
                answer.TrySetResult(false);
                throw;
            }
        });
        if (!queued)
        {
            throw new OperationCanceledException(session.Cts.Token);
        }
        return await answer.Task.WaitAsync(session.Cts.Token).ConfigureAwait(false);
    }

    /// <summary>Receives, sends and beats on one open link until it ends, then reports it.</summary>
    private async Task<End> RunLinkAsync(Session session, Link link)
    {
        Stopwatch openFor = Stopwatch.StartNew();
        string address = Address;
        session.SentMsgs = session.SentBytes = session.RecvMsgs = session.RecvBytes = 0;
        TaskCompletionSource<End> ended = new TaskCompletionSource<End>(TaskCreationOptions.RunContinuationsAsynchronously);
        End end;
        using (CancellationTokenSource linkCts = CancellationTokenSource.CreateLinkedTokenSource(session.Cts.Token))
        {
            Task sender = SendLoopAsync(session, link, ended, linkCts.Token);
            Task beat = HeartbeatLoopAsync(session, linkCts.Token);
            Task receiver = ReceiveLoopAsync(session, link, ended, linkCts.Token);
            end = await ended.Task.ConfigureAwait(false);
            linkCts.Cancel();
            try
            {
                await Task.WhenAll(sender, beat, receiver).ConfigureAwait(false);
            }
            catch
            {
                // The loops end by cancellation here.
            }
        }
        if (end.Kind == EndKind.PeerClosed && !session.Stopped)
        {
            // Answers the peer's close frame.
            using CancellationTokenSource grace = new CancellationTokenSource(CloseGraceMs);
            try
            {
                await link.CloseAsync(grace.Token).ConfigureAwait(false);
            }
            catch
            {
                // The peer may already be gone.
            }
        }
        link.Dispose();
        ReportStat(session, address, openFor.Elapsed.TotalSeconds, session.Stopped ? "stopped" : end.Kind.ToString());
        return session.Stopped ? new End(EndKind.Stopped, null) : end;
    }

    private async Task ReceiveLoopAsync(Session session, Link link, TaskCompletionSource<End> ended, CancellationToken token)
    {
        while (true)
        {
            byte[] message;
            using (CancellationTokenSource idle = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                int seconds = IdleTimeoutSeconds;
                if (seconds > 0)
                {
                    idle.CancelAfter(TimeSpan.FromSeconds(seconds));
                }
                try
                {
                    message = await link.ReceiveAsync(idle.Token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (token.IsCancellationRequested)
                    {
                        ended.TrySetResult(new End(EndKind.Stopped, null));
                    }
                    else if (idle.IsCancellationRequested)
                    {
                        ended.TrySetResult(new End(EndKind.Timeout, "timeout"));
                    }
                    else
                    {
                        ended.TrySetResult(new End(EndKind.Error, e.Message));
                    }
                    return;
                }
            }
            if (message == null)
            {
                ended.TrySetResult(new End(EndKind.PeerClosed, "closed by peer"));
                return;
            }
            Interlocked.Increment(ref session.RecvMsgs);
            Interlocked.Add(ref session.RecvBytes, message.Length);
            Deliver(session, message);
        }
    }

    /// <summary>Builds the receive task now and queues its hand-over; a throwing split is rethrown on the game's thread.</summary>
    private void Deliver(Session session, byte[] message)
    {
        if (!HasListener)
        {
            return;
        }
        ISocketRecvData data;
        try
        {
            data = Split(message);
        }
        catch (Exception e)
        {
            ExceptionDispatchInfo error = ExceptionDispatchInfo.Capture(e);
            Emit(session, error.Throw, recv: true);
            return;
        }
        Emit(session, () => CbReceive(data), recv: true);
    }

    private async Task SendLoopAsync(Session session, Link link, TaskCompletionSource<End> ended, CancellationToken token)
    {
        try
        {
            await foreach (Outgoing message in session.Out.Reader.ReadAllAsync(token).ConfigureAwait(false))
            {
                if (message == Outgoing.Close)
                {
                    if (!await link.CloseAsync(token).ConfigureAwait(false))
                    {
                        session.Cts.Cancel();
                    }
                    continue;
                }
                await link.SendAsync(message, token).ConfigureAwait(false);
                Interlocked.Increment(ref session.SentMsgs);
                Interlocked.Add(ref session.SentBytes, message.Data.Length);
            }
        }
        catch (Exception e) when (!token.IsCancellationRequested)
        {
            ended.TrySetResult(new End(EndKind.Error, e.Message));
        }
        catch (Exception)
        {
            // Cancelled with the link.
        }
    }

    private async Task HeartbeatLoopAsync(Session session, CancellationToken token)
    {
        try
        {
            while (true)
            {
                int seconds = HeartBeatSeconds;
                if (seconds <= 0)
                {
                    return;
                }
                await Task.Delay(TimeSpan.FromSeconds(seconds), token).ConfigureAwait(false);
                byte[] data = HeartBeatData;
                if (data != null && data.Length > 0)
                {
                    lock (_sync)
                    {
                        if (!session.Stopped && session.Phase == Phase.Open)
                        {
                            session.Out.Writer.TryWrite(new Outgoing(data, true));
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelled with the link.
        }
    }

    private void ReportStat(Session session, string address, double openSeconds, string endText)
    {
        Dictionary<string, object> row = new Dictionary<string, object>
        {
            ["loop"] = Name,
            ["address"] = address,
            ["openSeconds"] = Math.Round(openSeconds, 3),
            ["sentMsgs"] = Interlocked.Read(ref session.SentMsgs),
            ["sentBytes"] = Interlocked.Read(ref session.SentBytes),
            ["recvMsgs"] = Interlocked.Read(ref session.RecvMsgs),
            ["recvBytes"] = Interlocked.Read(ref session.RecvBytes),
            ["end"] = endText,
        };
        NetCore.ReportStat(StatTable, JsonSerializer.Serialize(row));
    }
}
