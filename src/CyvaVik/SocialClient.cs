/*
 * Keeps one framed TCP link to a social server and hands each received message to the handlers
 * registered for its command id. Connect resolves the host once and then asks U2Server for the
 * CyvaVik task, whose callback stores the live connection. The static U2TcpConnection events drive
 * three things: resending queued packets on connect, clearing state on close or drop, and parsing
 * received data. Send wraps a payload in a marked frame, or queues it when offline and retry is
 * set. Update sends acknowledgement keys, raises a 5-second activity event and reconnects after 10
 * seconds of silence.
 */
using System.Collections.Generic;
using System;
using CyvaVik;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyvaVik
{
    public class SocialClient : SingletonMono<SocialClient>
    {
        /// <summary>
        /// Receives the payload of one frame, without its head or tail bytes.
        /// </summary>
        public delegate void EventHandler(byte[] data);

        /// <summary>
        /// Set only by the AddTask callback when the socket reports connected, and cleared by
        /// ResetConn. IsConnect and every send depend on it being non-null.
        /// </summary>
        private U2TcpConnection connection;
        /// <summary>
        /// Bytes from the previous Parse that did not yet form a whole frame. They are prepended to
        /// the next read.
        /// </summary>
        private byte[] overflow;
        /// <summary>
        /// Adds the length of each written packet. totalGet adds a read only when Parse consumed
        /// all of it.
        /// </summary>
        private long totalSend;
        private long totalGet;
        /// <summary>
        /// Address cached after the first successful lookup, so later Connect calls skip DNS.
        /// Nothing here clears it.
        /// </summary>
        private string hostIp;
        /// <summary>
        /// The social server's address, an inspector setting.
        /// </summary>
        public string host = "social-tcp.example";
        public int port = 9008;

        public static event System.Action OnInit;
        public static event System.Action OnSocialTcpConn;
        public static event System.Action OnSocialAct;
        /// <summary>
        /// Raised for every Send with the command id and whether a connection was stored at that
        /// moment.
        /// </summary>
        public static event System.Action<int, bool> OnSendTcpData;

        /// <summary>
        /// A queued send: the command id and the payload array as it was passed to Send.
        /// </summary>
        struct RetryCache
        {
            public int cmd;
            public byte[] data;

            public RetryCache(int cmd, byte[] data)
            {
                this.cmd = cmd;
                this.data = data;
            }
        }

        /// <summary>
        /// Sends made with retry while offline. ReSend replays them on the next OnConnected.
        /// </summary>
        List<RetryCache> retryList = new List<RetryCache>();
        /// <summary>
        /// Nonzero keys of received frames. The next Update sends them back as one acknowledgement.
        /// </summary>
        List<int> cmdList = new List<int>();

        DateTime lastTime = DateTime.Now;
        /// <summary>
        /// Reset by Parse and by each successful connect callback. ActiveTimeOut reconnects when
        /// more than 10 seconds pass without it moving.
        /// </summary>
        DateTime lastRcvTime = DateTime.Now;
        /// <summary>
        /// Format for a traffic log line. Its three slots take the total, sent and received
        /// amounts.
        /// </summary>
        readonly string logTr = "<color=#FF00CC>社交流量统计:</color> <color=#FF9900>总流量:{0:0.00}kb</color>  (<color=#CCFF99>上行:{1:0.00}kb</color> <color=#66CCFF>下行:{2:0.00}kb</color>)";

        /// <summary>
        /// Maps a command id to a multicast handler. An id keeps an entry only while at least one
        /// handler is attached.
        /// </summary>
        Dictionary<int, EventHandler> eventList = new Dictionary<int, EventHandler>();

        /// <summary>
        /// Subscribes to the static connection events before starting the polling loop, since that
        /// loop is what makes the connections that raise them.
        /// </summary>
        public override void OnSingletonInit()
        {
            OnInit?.Invoke();

            U2TcpConnection.OnConnected += OnConnected;
            U2TcpConnection.OnClose += OnClose;
            U2TcpConnection.OnDataReceived += OnDataReceived;
            U2TcpConnection.OnDisconnected += OnDisconnected;

            SceneManager.sceneLoaded += OnSceneLoaded;
            U2Server.StartThread();
        }

        void OnDestroy()
        {
            // Disconnects while the CyvaVik task still exists, then unhooks events, stops polling
            // for every server and drops all listeners.
            DisConnect();
            U2TcpConnection.OnConnected -= OnConnected;
            U2TcpConnection.OnClose -= OnClose;
            U2TcpConnection.OnDataReceived -= OnDataReceived;
            U2TcpConnection.OnDisconnected -= OnDisconnected;

            SceneManager.sceneLoaded -= OnSceneLoaded;
            U2Server.StopThread();

            RemoveListenerAll();
        }

        /// <summary>
        /// 游戏退出后台
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            // Pausing closes every server's socket and stops polling. Resuming restarts polling,
            // and each connection then reconnects through its own Update.
            U2Server.OnApplicationPause(pause);
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
        }

        void Update()
        {
            // All three checks need a stored connection. While disconnected, no heartbeat,
            // acknowledgement or timeout runs.
            if (!IsConnect)
                return;
            UploadActive();
            UploadCmdKeyConf();
            ActiveTimeOut();
        }

        public void Connect()
        {
            // There are three paths. A literal IP is stored and Connect runs again to reach the
            // task branch. A name is looked up, and an unchanged result from GetIPFromDns counts
            // as failure, so MonoBehaviour.Invoke retries Connect by name 2 seconds later. A
            // cached hostIp goes straight to AddTask.
            if (string.IsNullOrEmpty(hostIp))
            {
                if (Backend.IsIpAddress(host))
                {
                    hostIp = host;
                    Connect();
                }
                else
                {
                    var ip = Backend.GetIPFromDns(host);
                    if (ip != host)
                    {
                        hostIp = ip;
                        Connect();
                    }
                    else
                    {
                        Invoke("Connect", 2f);
                    }
                }
            }
            else
            {
                // For an existing task, U2Server runs this callback at once. For a new one, it
                // runs after each successful socket connect.
                AddTask("CyvaVik", hostIp, port, (server) =>
                {
                    SocialConfig.Log("AddTask IsConnected = {0} ip = {1}", server.connection.IsConnected, hostIp);
                });
            }
        }

        /// <summary>
        /// Cancels a pending DNS retry and removes the CyvaVik task, which closes its socket when
        /// no other task shares it. It also clears the stored connection, queued sends and unsent
        /// acknowledgement keys.
        /// </summary>
        public void DisConnect()
        {
            CancelInvoke("Connect");
            U2Server.RemoveTask("CyvaVik");
            ResetConn();
            retryList.Clear();
            cmdList.Clear();
        }

        /// <summary>
        /// True while a connection object is stored. This follows the connect callback and the
        /// close and drop events rather than polling the socket.
        /// </summary>
        public bool IsConnect
        {
            get
            {
                return connection != null;
            }
        }

        void ResetConn()
        {
            connection = null;
            overflow = null;
        }

        /// <summary>
        /// Stores the connection only if the socket reports connected when the callback runs. It
        /// restarts the silence clock so the 10-second timeout begins fresh.
        /// </summary>
        void AddTask(string taskName, string host, int port, Action<U2Server> callback = null)
        {
            U2Server.GetServer(taskName, host, port, (server) =>
            {
                if (server.connection.IsConnected)
                {
                    connection = server.connection;
                    lastRcvTime = DateTime.Now;
                }
                callback?.Invoke(server);
            });
        }

        /// <summary>
        /// For a new server, the connect callback runs just before this event in the same
        /// main-thread action, so connection is already stored when ReSend checks IsConnect.
        /// </summary>
        void OnConnected(U2TcpConnection conn, bool ok)
        {
            SocialConfig.Log("SocialClient OnConnected");
            OnSocialTcpConn?.Invoke();
            ReSend();
        }

        void OnDisconnected(U2TcpConnection conn)
        {
            // The close and drop events are static and conn is not compared with connection, so
            // any U2TcpConnection going down clears this client's link and partial frame.
            ResetConn();
            SocialConfig.Log("SocialClient OnDisconnected");
        }

        void OnDataReceived(U2TcpConnection conn, byte[] bytes)
        {
            SocialConfig.Log("SocialClient OnDataReceived");
            Parse(bytes);
        }

        void OnClose(U2TcpConnection conn)
        {
            ResetConn();
            SocialConfig.Log("SocialClient OnClose");
        }

        void UploadActive()
        {
            // Compares against the previous firing, so frequent Update calls raise OnSocialAct at
            // most once per 5 seconds.
            if (DateTime.Now.Subtract(lastTime).TotalSeconds > 5d)
            {
                lastTime = DateTime.Now;
                OnSocialAct?.Invoke();
                PrintTraffic();
            }
        }

        void UploadCmdKeyConf()
        {
            // Sends every collected key in one packet under command 0x100008, then empties the
            // list.
            if (cmdList.Count > 0)
            {
                var content = "上报指令确认收到";
                for (int i = 0; i < cmdList.Count; i++)
                {
                    content += cmdList[i].ToString() + "|";
                }
                SocialConfig.LogRed(content);
                Send(0x100008, BytesUtil.ToBytes(cmdList), true);
                cmdList.Clear();
            }
        }

        void ActiveTimeOut()
        {
            // Every received read resets this clock in Parse, even one whose frames are skipped or
            // malformed.
            if (DateTime.Now.Subtract(lastRcvTime).TotalSeconds > 10d)
            {
                SocialConfig.LogRed("连接超时 {0}秒内没收到数据 重连", 10f);
                // DisConnect removes the task, so Connect builds a new server and socket from the
                // cached hostIp.
                DisConnect();
                Connect();
            }
        }

        void PrintTraffic()
        {
        }

        /// <summary>
        /// Frame layout, each field a 4-byte int in machine byte order: head marker, payload
        /// length, cmd, two fields set to 1 (read back as game id and version), a zero key, the
        /// payload, then a tail marker. A 10-byte payload gives a 38-byte frame. A null or empty
        /// payload gives an empty array, which Write refuses.
        /// </summary>
        byte[] PackData(int cmd, byte[] data)
        {
            if (Utils.ArrayIsNullOrEmpty(data))
            {
                return new byte[0];
            }

            var cache = new List<byte>();

            cache.AddRange(BitConverter.GetBytes(1129140300));
            cache.AddRange(BitConverter.GetBytes(data.Length));
            cache.AddRange(BitConverter.GetBytes(cmd));
            cache.AddRange(BitConverter.GetBytes(1));
            cache.AddRange(BitConverter.GetBytes(1));
            cache.AddRange(BitConverter.GetBytes(0));
            cache.AddRange(data);

            SocialConfig.Log("发送 cmd: 0x{0} 长度 = {1} 内容:{2}", Convert.ToString(cmd, 16), data.Length, BitConverter.ToString(data));

            cache.AddRange(BitConverter.GetBytes(1280331075));

            return cache.ToArray();
        }

        /// <summary>
        /// Returns whether a connection was stored. When none is stored, the payload is queued for
        /// ReSend if retry is true and dropped otherwise.
        /// </summary>
        public bool Send(int cmd, byte[] data, bool retry = false)
        {
            var connected = this.IsConnect;
            if (connected)
            {
                var packet = PackData(cmd, data);
                connection.Write(packet);
                totalSend += packet.Length;
            }
            else if (retry)
            {
                retryList.Add(new RetryCache(cmd, data));
                SocialConfig.Log("发送失败缓存 cmd: 0x{0} ", Convert.ToString(cmd, 16));
            }
            OnSendTcpData?.Invoke(cmd, connected);
            return connected;
        }

        void ReSend()
        {
            if (!IsConnect || BytesUtil.ListIsNullOrEmpty(retryList))
                return;
            // Works on a copy and clears the queue first, because each Send with retry can add
            // back to retryList during the loop if the link is gone again.
            var valueList = new List<RetryCache>(retryList);
            retryList.Clear();
            SocialConfig.Log("重新发送缓存 数量：{0}", valueList.Count);
            foreach (var c in valueList)
            {
                SocialConfig.Log("重新发送缓存 cmd: 0x{0}", Convert.ToString(c.cmd, 16));
                Send(c.cmd, c.data, true);
            }
        }

        /// <summary>
        /// Reads six ints from idx onward. It fails without consuming anything when fewer than
        /// HEADER_LENTH bytes remain, when the head marker differs, or when the length is negative
        /// or too large.
        /// </summary>
        bool TryGetPackHeader(byte[] buffer, int idx, out SocialConfig.TagPackHeader data)
        {
            if (idx + SocialConfig.HEADER_LENTH > buffer.Length)
            {
                data = default(SocialConfig.TagPackHeader);
                return false;
            }
            data.headflag = BytesUtil.Read<int>(buffer, ref idx);
            if (data.headflag != 1129140300)
            {
                SocialConfig.Log("协议头字段值错误 headflag = {0}", data.headflag);
                data = default(SocialConfig.TagPackHeader);
                return false;
            }
            data.data_len = BytesUtil.Read<int>(buffer, ref idx);
            // Bounding data_len here keeps HEADER_LENTH + data_len + TAILER_LENTH within int range
            // when Parse adds them to idx.
            if (data.data_len < 0 || data.data_len > int.MaxValue - SocialConfig.HEADER_LENTH - SocialConfig.TAILER_LENTH)
            {
                SocialConfig.Log("协议头长度字段值错误 data_len = {0}", data.data_len);
                data = default(SocialConfig.TagPackHeader);
                return false;
            }
            data.cmd = BytesUtil.Read<int>(buffer, ref idx);
            data.gameid = BytesUtil.Read<int>(buffer, ref idx);
            data.version = BytesUtil.Read<int>(buffer, ref idx);
            data.key = BytesUtil.Read<int>(buffer, ref idx);
            return true;
        }

        /// <summary>
        /// Checks that TAILER_LENTH bytes exist at idx and that they hold the tail marker.
        /// </summary>
        bool TryGetPackTailer(byte[] buffer, int idx, out SocialConfig.TagPackTailer data)
        {
            if (idx < 0 || idx > buffer.Length - SocialConfig.TAILER_LENTH)
            {
                data = default(SocialConfig.TagPackTailer);
                return false;
            }
            data.tailflag = BytesUtil.Read<int>(buffer, ref idx);
            if (data.tailflag != 1280331075)
            {
                SocialConfig.Log("协议尾字段值错误 tailflag = {0}", data.tailflag);
                data = default(SocialConfig.TagPackTailer);
                return false;
            }
            return true;
        }

        void Parse(byte[] bytes)
        {
            lastRcvTime = DateTime.Now;

            if (Utils.ArrayIsNullOrEmpty(bytes))
            {
                SocialConfig.Log("收到数据为空");
                return;
            }
            SocialConfig.Log("-------------开始解析------------");

            // Joins the saved partial frame to this read, so a frame split across reads is parsed
            // whole.
            if (!Utils.ArrayIsNullOrEmpty(overflow))
            {
                var cache = new List<byte>(overflow);
                cache.AddRange(bytes);
                bytes = cache.ToArray();
                overflow = null;
            }
            var idx = 0;
            var header = new SocialConfig.TagPackHeader();
            var tailer = new SocialConfig.TagPackTailer();
            // Each pass consumes one whole frame. It stops at the first incomplete frame, or drops
            // the rest at a malformed one.
            while (idx < bytes.Length)
            {
                if (TryGetPackHeader(bytes, idx, out header))
                {
                    // For example, with a 10-byte payload the tail is sought HEADER_LENTH + 10
                    // bytes past idx. A good frame then advances idx by that plus TAILER_LENTH.
                    var offset = SocialConfig.HEADER_LENTH + header.data_len;
                    if (TryGetPackTailer(bytes, idx + offset, out tailer))
                    {
                        // Frames with another game id or version are skipped, but they are still
                        // consumed and their key is acknowledged.
                        if (header.gameid != 1)
                        {
                            SocialConfig.Log("游戏ID不一致 收到的游戏ID:{0}, 当前游戏ID:{1}", header.gameid, 1);
                        }
                        else if (header.version != 1)
                        {
                            SocialConfig.Log("协议版本号不一致 收到的版本号:{0}, 当前版本号:{1}", header.version, 1);
                        }
                        else if (HaveListener(header.cmd))
                        {
                            var payload = BytesUtil.ToBytes(bytes, idx + SocialConfig.HEADER_LENTH, header.data_len);
                            SocialConfig.Log("收到CMD指令ID:0x{0} key:{1} 内容:{2} 长度:{3}", Convert.ToString(header.cmd, 16), header.key, BitConverter.ToString(payload), payload.Length);
                            Invoke(header.cmd, payload);
                        }
                        else
                        {
                            SocialConfig.Log("收到CMD指令ID:0x{0} key:{1} 但没有监听", Convert.ToString(header.cmd, 16), header.key);
                        }
                        // A nonzero key is queued for acknowledgement whatever the checks above
                        // decided.
                        if (header.key != 0)
                        {
                            cmdList.Add(header.key);
                        }
                        idx += offset + SocialConfig.TAILER_LENTH;
                        continue;
                    }
                    else
                    {
                        SocialConfig.Log("协议尾数据格式错误");
                        // A wrong tail marker is not mended by more bytes: the rest is dropped.
                        if (bytes.Length - idx - offset >= SocialConfig.TAILER_LENTH)
                        {
                            idx = bytes.Length;
                        }
                    }
                }
                else
                {
                    SocialConfig.Log("协议头数据格式错误");
                    // Nor is a wrong head marker or length: the rest is dropped.
                    if (bytes.Length - idx >= SocialConfig.HEADER_LENTH)
                    {
                        idx = bytes.Length;
                    }
                }
                // Reached on an incomplete frame, where idx stays put and the remainder becomes
                // overflow, or on a malformed one, where idx is at the end and nothing is kept.
                break;
            }

            // For example, a read holding one full frame plus 10 bytes of the next leaves idx at
            // those 10 bytes. They are saved, and this read adds nothing to totalGet.
            if (idx < bytes.Length)
            {
                overflow = BytesUtil.ToBytes(bytes, idx);
                SocialConfig.Log("断包了 缓存数据 = {0}", BitConverter.ToString(overflow));
            }
            else
            {
                totalGet += bytes.Length;
            }
            SocialConfig.Log("-------------结束解析------------");
        }

        /// <summary>
        /// Combines with any existing handler for the id, so adding the same handler twice makes it
        /// run twice per frame.
        /// </summary>
        public void AddListener(int eventName, EventHandler handler)
        {
            EventHandler handlers;
            if (eventList.TryGetValue(eventName, out handlers))
            {
                handlers += handler;
                eventList[eventName] = handlers;
            }
            else
            {
                eventList.Add(eventName, handler);
            }
        }

        public bool HaveListener(int eventName)
        {
            return eventList.ContainsKey(eventName);
        }

        /// <summary>
        /// Delegate subtraction removes one occurrence. The entry is deleted when no handler is
        /// left, so HaveListener then returns false.
        /// </summary>
        public void RemoveListener(int eventName, EventHandler handler)
        {
            EventHandler handlers;
            if (eventList.TryGetValue(eventName, out handlers))
            {
                handlers -= handler;
                if (handlers == null)
                {
                    eventList.Remove(eventName);
                }
                else
                {
                    eventList[eventName] = handlers;
                }
            }
        }

        void RemoveListener(int eventName)
        {
            if (HaveListener(eventName))
            {
                eventList.Remove(eventName);
            }
        }

        void RemoveListenerAll()
        {
            eventList.Clear();
        }

        /// <summary>
        /// Runs the handler chain synchronously and reports whether one was registered. An
        /// exception from a handler propagates to Parse.
        /// </summary>
        bool Invoke(int eventName, byte[] data = null)
        {
            EventHandler handler;
            if (eventList.TryGetValue(eventName, out handler))
            {
                handler(data);
                return true;
            }
            return false;
        }
    }
}
