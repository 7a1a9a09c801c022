using UnityEngine;
using System.Text;
using System;
using U2;

public class HttpReceiveData
{
    public short codeId;
    public int create;
    public int roomId;
    public int userId;
    public short playerId;

    public HttpReceiveData(){}
    
    public void DebugString()
    {
        Debugger.Log("==HttpReceiveData==   codeId = " + codeId
            + " create = " + create + " roomId " + roomId + " playerId " + playerId +
            " userId " + userId);
    }
}

public class ReceiveData
{
    public short codeId;
    public string content;
    public long time;
    public byte playerId;
    public int userId;
    public bool isSuccess;
    public ReceiveData() { }

    public void DebugString()
    {
        Debugger.Log("==ReceiveData=   codeId = " + codeId
            + " content = " + content + " time " + time + " playerId " + playerId +
            " userId " + userId + " isSuccess " + isSuccess); 
    }
}

/// <summary>
/// One received message. Execute raises OnReceivedData with the loop name, the raw bytes and the
/// receive timestamp, and leaves parsing to subscribers.
/// </summary>
public class ReceiveSocketData : ISocketRecvData
{
    public static event Action<string , byte[] , long > OnReceivedData;
    protected byte[] m_content;
    protected long m_lRecvTimestamp;
    protected string m_szTaskLoopName = String.Empty;

    ReceiveData socketData = new ReceiveData();

    public ReceiveSocketData()
    {
    }

    public string GetTaskLoopName()
    {
        return m_szTaskLoopName;
    }

    private void Clear()
    {
        socketData.codeId = 0;
        socketData.content = string.Empty;
        socketData.time = 0;
        socketData.playerId = 0;
        socketData.userId = 0;
        socketData.isSuccess = false;
    }

    public long GetRecvTimestamp()
    {
        return m_lRecvTimestamp;
    }

    public void SetOriginData(string taskLoopName, byte[] content, long recvTimestamp)
    {
        m_szTaskLoopName = taskLoopName;
        m_lRecvTimestamp = recvTimestamp;
        m_content = content;
    }

    public void Decode()
    {
    }

    public void Execute()
    {
        if (OnReceivedData != null) {
            OnReceivedData(m_szTaskLoopName, m_content, m_lRecvTimestamp);
        }
    }

    /// <summary>
    /// On the outside loop a message is a 2-byte code, read by BitConverter in machine byte order,
    /// followed by a payload at offset 2. Code 10 reads one state byte at offset 2 and an 8-byte id
    /// at offset 3.
    /// </summary>
    void debugLog()
    {
        // A message shorter than 2 bytes has no room for the code, so it is only logged.
        if (m_content.Length < 2)
        {
            Debugger.Log("error==== receive msg Length < 2  m_szTaskLoopName==" + m_szTaskLoopName);
            return;
        }
        if (m_szTaskLoopName == "WS_Skidstorm_OutSide")
        {
            Int16 codeId = BitConverter.ToInt16(m_content, 0);
            int recLength = 2;
            // Code 10000 is neither parsed nor dispatched.
            if (codeId == 10000)
            {
                return;
            }
            socketData.codeId = codeId;
            if (codeId == 2 || codeId == 4)
            {
                // Codes 2 and 4 treat every byte after the code as ASCII text.
                string resStr = Encoding.ASCII.GetString(m_content, recLength, m_content.Length - recLength);
                
                socketData.content = resStr;
            }
            else if (codeId == 5)
            {
                Int64 time = BitConverter.ToInt64(m_content, recLength);
                socketData.time = time;
            }
            else if (codeId == 6)
            {
                byte playerId = m_content[recLength];
                socketData.playerId = playerId;
            }
            else if (codeId == 1 || codeId == 3 || codeId == 7)
            {
                int isSuccess = m_content[recLength];
                socketData.isSuccess = isSuccess == 1 ? true : false;
            }
            else if (codeId == 8)
            {
                // The cast keeps only the low 32 bits of the 8-byte value, so an id of 2^32 + 5
                // becomes 5.
                int userId = (int)BitConverter.ToInt64(m_content, recLength);
                socketData.userId = userId;
            }
            else if (codeId == 9)
            {
                int userId = (int)BitConverter.ToInt64(m_content, recLength);
                socketData.userId = userId;
            }
            else if (codeId == 10)
            {
                byte state = m_content[recLength];
                recLength += 1;
                int userId = (int)BitConverter.ToInt64(m_content, recLength);
                socketData.userId = userId;
            }

            // The same socketData instance is dispatched each time and is not cleared here, so
            // fields this message does not set keep their earlier values.
            EventDispatcher.Instance.InvokeEvent("ON_SOCKET_OUTSIDE_RECEIVE_DADA", socketData);
        }
        if (m_szTaskLoopName == "WS_Skidstorm_Game")
        {
            Int16 codeId = BitConverter.ToInt16(m_content, 0);
            if (codeId == 10000)
            {
                return;
            }
          
            string resStr = Encoding.ASCII.GetString(m_content);
        }
        if (m_szTaskLoopName == "Skidstorm_Udp")
        {
            string resStr = Encoding.ASCII.GetString(m_content);
        }
    }
}
