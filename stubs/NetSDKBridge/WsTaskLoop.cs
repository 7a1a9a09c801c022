// Stands in for the maker's native net library: its WebSocket task loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A WebSocket loop over <see cref="ClientWebSocket"/>. Each whole message (text or binary) is one
/// received task; the backlog of received tasks drives the overstock callbacks.
/// </summary>
internal sealed class WsTaskLoop : SocketTaskLoop
{
    private sealed class WsLink : Link
    {
        private readonly ClientWebSocket _socket;
        private readonly byte[] _buffer = new byte[16 * 1024];

        internal WsLink(ClientWebSocket socket)
        {
            _socket = socket;
        }

        internal override async Task<byte[]> ReceiveAsync(CancellationToken token)
        {
            using MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(_buffer), token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                message.Write(_buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    return message.ToArray();
                }
            }
        }

        internal override Task SendAsync(Outgoing message, CancellationToken token)
        {
            WebSocketMessageType type = message.Binary ? WebSocketMessageType.Binary : WebSocketMessageType.Text;
            return _socket.SendAsync(new ArraySegment<byte>(message.Data), type, true, token);
        }

        internal override async Task<bool> CloseAsync(CancellationToken token)
        {
            WebSocketState state = _socket.State;
            if (state == WebSocketState.Open || state == WebSocketState.CloseReceived)
            {
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, token).ConfigureAwait(false);
            }
            return true;
        }

        public override void Dispose()
        {
            _socket.Dispose();
        }
    }

    private bool _risen;
    private bool _maxed;

    internal WsTaskLoop(string name)
        : base(name)
    {
    }

    internal volatile string Url;
    internal volatile IWsListener Listener;

    /// <summary>Backlog levels of the overstock callbacks; 0 turns one off.</summary>
    internal volatile int RiseThreshold, DropThreshold, MaxThreshold;

    protected override int ReconnectCount => NetCore.WsReconnectCount;
    protected override string Address => Url;
    protected override string StatTable => "ws_link";
    protected override bool HasListener => Listener != null;

    /// <summary>Connects to Url; "host:port/path" with no scheme is taken as ws://.</summary>
    protected override async Task<Link> ConnectAsync(CancellationToken token)
    {
        string url = Url ?? throw new InvalidOperationException("no url");
        Uri uri = new Uri(url.Contains("://") ? url : "ws://" + url);
        ClientWebSocket socket = new ClientWebSocket();
        try
        {
            string agent = NetCore.UserAgent;
            if (agent != null)
            {
                socket.Options.SetRequestHeader("User-Agent", agent);
            }
            await socket.ConnectAsync(uri, token).ConfigureAwait(false);
            return new WsLink(socket);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }

    protected override ISocketRecvData Split(byte[] content)
    {
        return Listener?._SplitWsRecieveData(Name, content, content.Length);
    }

    protected override void CbReceive(ISocketRecvData data) => Listener?.OnWsRecieveData(Name, data);
    protected override void CbOpened() => Listener?.OnWsOpend(Name);
    protected override void CbReconnected() => Listener?.OnWsReconnect(Name);
    protected override void CbConnectError() => Listener?.OnWsConnectError(Name);
    protected override void CbConnectCancel() => Listener?.OnWsConnectCancel(Name);
    protected override void CbClosedBySelf() => Listener?.OnWsClosedBySelf(Name);
    protected override void CbClosedByPause() => Listener?.OnWsClosedByPause(Name);
    protected override void CbClosedByBackground() => Listener?.OnWsClosedByBackground(Name);
    protected override void CbClosedByTimeout() => Listener?.OnWsClosedByTimeout(Name);
    protected override void CbClosedByElse(string reason) => Listener?.OnWsClosedByElse(Name, reason);

    protected override bool CbPreTryReconnect(string reason, int reconnectCount)
    {
        IWsListener listener = Listener;
        return listener == null || listener.PreWsTryReconnect(Name, reason, reconnectCount);
    }

    /// <summary>Rise and max when the waiting backlog reaches their levels, once per rise.</summary>
    protected override void BeforePump(int backlog)
    {
        IWsListener listener = Listener;
        int rise = RiseThreshold;
        int max = MaxThreshold;
        if (rise > 0 && !_risen && backlog >= rise)
        {
            _risen = true;
            listener?.OnWsOverstockRise(Name);
        }
        if (max > 0 && !_maxed && backlog >= max)
        {
            _maxed = true;
            listener?.OnWsOverstockMax(Name);
        }
    }

    /// <summary>Drop when the backlog is back down to its level after a rise or max.</summary>
    protected override void AfterPump(int backlog)
    {
        if ((_risen || _maxed) && backlog <= DropThreshold)
        {
            _risen = false;
            _maxed = false;
            Listener?.OnWsOverstockDrop(Name);
        }
    }
}
