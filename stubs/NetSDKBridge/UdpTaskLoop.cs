// Stands in for the maker's native net library: its UDP task loop.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A UDP loop over <see cref="UdpClient"/>, connected to one host and port. Each datagram is one
/// received task. A socket error is reconnected; a silence longer than the timeout closes the
/// loop without reconnecting, as a new socket proves nothing about the peer.
/// </summary>
internal sealed class UdpTaskLoop : SocketTaskLoop
{
    private sealed class UdpLink : Link
    {
        private readonly UdpClient _client;

        internal UdpLink(UdpClient client)
        {
            _client = client;
        }

        internal override async Task<byte[]> ReceiveAsync(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    UdpReceiveResult result = await _client.ReceiveAsync(token).ConfigureAwait(false);
                    return result.Buffer;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused || e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // An earlier datagram found no listener: not a failure of this socket.
                }
            }
        }

        internal override async Task SendAsync(Outgoing message, CancellationToken token)
        {
            try
            {
                await _client.SendAsync(message.Data, token).ConfigureAwait(false);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused || e.SocketErrorCode == SocketError.ConnectionReset)
            {
                // As above: the peer had no listener for an earlier datagram.
            }
        }

        internal override Task<bool> CloseAsync(CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public override void Dispose()
        {
            _client.Dispose();
        }
    }

    internal UdpTaskLoop(string name)
        : base(name)
    {
    }

    internal volatile string Host;
    internal volatile int Port;
    internal volatile IUdpListener Listener;

    protected override int ReconnectCount => NetCore.UdpReconnectCount;
    protected override string Address => Host + ":" + Port;
    protected override string StatTable => "udp_link";
    protected override bool RetryOnTimeout => false;
    protected override bool HasListener => Listener != null;

    /// <summary>Resolves Host (IPv4 first) and connects a socket to it and Port.</summary>
    protected override async Task<Link> ConnectAsync(CancellationToken token)
    {
        string host = Host ?? throw new InvalidOperationException("no host");
        IPAddress[] addresses = await Dns.GetHostAddressesAsync(host, token).ConfigureAwait(false);
        IPAddress address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
        UdpClient client = new UdpClient(address.AddressFamily);
        try
        {
            client.Connect(new IPEndPoint(address, Port));
            return new UdpLink(client);
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    /// <summary>Takes the host from a bare host name or address, or from a URL.</summary>
    internal void SetUrl(string url, int port)
    {
        string host = url;
        if (url != null && Uri.TryCreate(url.Contains("://") ? url : "udp://" + url, UriKind.Absolute, out Uri uri))
        {
            host = uri.DnsSafeHost;
        }
        Host = host;
        Port = port;
    }

    protected override ISocketRecvData Split(byte[] content)
    {
        return Listener?._SplitUdpRecieveData(Name, content, content.Length);
    }

    protected override void CbReceive(ISocketRecvData data) => Listener?.OnUdpRecieveData(Name, data);
    protected override void CbOpened() => Listener?.OnUdpOpend(Name);
    protected override void CbReconnected() => Listener?.OnUdpReconnect(Name);
    protected override void CbConnectError() => Listener?.OnUdpConnectError(Name);

    /// <summary>UDP has no cancelled-connect callback: a quit while connecting reports closed by self.</summary>
    protected override void CbConnectCancel() => Listener?.OnUdpClosedBySelf(Name);
    protected override void CbClosedBySelf() => Listener?.OnUdpClosedBySelf(Name);
    protected override void CbClosedByPause() => Listener?.OnUdpClosedByPause(Name);
    protected override void CbClosedByBackground() => Listener?.OnUdpClosedByBackground(Name);
    protected override void CbClosedByTimeout() => Listener?.OnUdpClosedByTimeout(Name);
    protected override void CbClosedByElse(string reason) => Listener?.OnUdpClosedByElse(Name, reason);

    protected override bool CbPreTryReconnect(string reason, int reconnectCount)
    {
        IUdpListener listener = Listener;
        return listener == null || listener.PreUdpTryReconnect(Name, reason, reconnectCount);
    }
}
