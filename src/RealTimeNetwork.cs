/*
 * Keeps one TCP connection to a game server and exchanges GameMessage.Message values, each framed
 * as a 4-byte big-endian length followed by the protobuf body. A background thread polls the
 * socket, splits bytes into prefix and body queues, decodes complete messages and queues them. A
 * coroutine on the main thread drains that queue into onRecieve, whose ShareEvent handler forwards
 * to onRecieveMessage and echoes SYNC and PING messages. Update sends a ping after ten idle
 * seconds and reports read failures flagged by the thread. Send and reading do nothing until
 * Connect has set socketReady.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;

/// <summary>
/// Singleton component; Instance creates it on its own GameObject the first time it is read.
/// </summary>
public class RealTimeNetwork : MonoBehaviour
{

    // delegates

    public delegate void OnRecieve(int type, GameMessage.Message message);
    public delegate void OnRecieveMessage(GameMessage.Message message);

    // consts
    public const int PROTO_TYPE_SIZE = 4;
    /// <summary>
    /// Length of the frame's size prefix; ReadSocket fills protoSize up to this many bytes before
    /// any byte counts as body.
    /// </summary>
    public const int PROTO_SIZE = 4;


    // variables

    public string Host = "10.0.81.149";
    public int Port = 8099;

    /// <summary>
    /// True only between a successful Connect and Disconnect; Send and ReadSocket return at once
    /// while it is false.
    /// </summary>
    public bool socketReady = false;
    public TcpClient mySocket = null;
    public NetworkStream theStream = null;

    public char[] currentReadData = new char[1024];

    public bool stopNetworking = false;
    public bool closeSocket = false;

    /// <summary>
    /// Body bytes received so far; they can include bytes of the next frame until ReadSocket moves
    /// them into protoSize.
    /// </summary>
    public Queue<byte> incomingData = new Queue<byte>();
    /// <summary>
    /// Holds at most PROTO_SIZE bytes: the size prefix of the frame being assembled.
    /// </summary>
    public Queue<byte> protoSize = new Queue<byte>();
    /// <summary>
    /// Decoded messages handed from the reading thread to the Receive coroutine, guarded by
    /// recieveMutex.
    /// </summary>
    public Queue<GameMessage.Message> messagesToProcess = new Queue<GameMessage.Message>();

    public MySerializer mySerializer;

    /// <summary>
    /// While true, Receive leaves messages queued; they are delivered in arrival order once it is
    /// cleared.
    /// </summary>
    public bool pauseProcessing = false;

    public int player = 0;

    private static bool isShuttingDown = false;
    public OnRecieve onRecieve;
    public OnRecieveMessage onRecieveMessage;
    public Thread readingThread;
    /// <summary>
    /// Volatile so a failure flagged on the reading thread is seen by Update on the main thread.
    /// </summary>
    private volatile bool readFailed;

    public object recieveMutex = new object();
    public object closeMutex = new object();

    /// <summary>
    /// Time of the last connect, send or delivered message, in realtimeSinceStartup seconds; drives
    /// the ping interval.
    /// </summary>
    private double lastOperationTime = 0;

    //singleton
    static RealTimeNetwork instance = null;
    public static RealTimeNetwork Instance
    {
        get
        {
            // After OnApplicationQuit sets isShuttingDown, this returns null instead of building a
            // new object.
            if (instance == null && !isShuttingDown)
            {
                // Need to create a new GameObject to attach the singleton to.
                var singletonObject = new GameObject("Singleton - NetGameClient");
                // Keeps the connection alive across scene loads.
                DontDestroyOnLoad(singletonObject);

                instance = singletonObject.AddComponent<RealTimeNetwork>();
            }

            return instance;
        }
    }

    void Start()
    {
        mySocket = null;
        pauseProcessing = false;

        // The thread starts before any connection and idles, since ReadSocket returns while
        // socketReady is false.
        readingThread = new Thread(RecieveThreadFunc);
        readingThread.Start();

        StartCoroutine("Receive");
        mySerializer = new MySerializer();

        // Every message delivered by Receive passes through ShareEvent.
        onRecieve += new OnRecieve(ShareEvent);

        pingMessage = new GameMessage.Message();
        pingMessage.type = GameMessage.Message.MessageType.PING;
    }

    void Update()
    {
        // A read that failed on the reading thread is told here, on the main thread.
        if (readFailed)
        {
            // Reset here so each raised flag produces one error report and one failure event.
            readFailed = false;
            PvPFlowManager.DebugAction_TrackError(PvPFlowManager.PvPNetError.SOCKED_CLOSED);
            EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
        }
        if (IsConnected())
        {
            // For example, last activity at 100.0 and now 110.5 gives 10.5 > 10, so a ping goes
            // out and the timer restarts.
            if (Time.realtimeSinceStartup - lastOperationTime > 10 /* seconds */)
            {
                Debug.Log("******** Sending Ping Message ********");
                Send(pingMessage);
                lastOperationTime = Time.realtimeSinceStartup;
            }
        }
    }

    public void Connect(string server, int port)
    {
        try
        {
            Host = server;
            Port = port;
            // Taken under closeMutex so a partial frame left from an earlier connection is not
            // joined to the new stream.
            lock (closeMutex)
            {
                protoSize.Clear();
                incomingData.Clear();
            }
            // Connects synchronously; if it throws, socketReady is not set and the error is only
            // logged.
            mySocket = new TcpClient(Host, Port);
            theStream = mySocket.GetStream();
            socketReady = true;
            lastOperationTime = Time.realtimeSinceStartup;
        }
        catch (Exception e)
        {
            Debug.Log("Socket error: " + e);
        }
    }

    public bool IsConnected()
    {
        return (mySocket != null && mySocket.Connected);
    }

    public void Disconnect()
    {
        // Without this guard, theStream and mySocket could be null below.
        if (!socketReady) return;

        Host = string.Empty;

        // Same lock as the read loop, so the stream is never closed while ReadSocket is reading
        // it.
        lock (closeMutex)
        {
            theStream.Close();
            theStream = null;
            Debug.Log("mySocketClose");
            mySocket.Close();
            mySocket = null;
        }
        socketReady = false;
    }

    void OnApplicationQuit()
    {
        Disconnect();

        if (instance != null)
        {
            Destroy(instance.gameObject);

            if (readingThread != null)
            {
                readingThread.Abort();
                readingThread = null;
            }

            instance = null;
            isShuttingDown = true;
        }
    }

    public void Send(GameMessage.Message message, bool setUser = true)
    {
        if (!socketReady) return;

        try
        {
            // Echoed messages pass false so the userId they arrived with is kept.
            if (setUser)
                message.userId = InstanceManager.RequestNetwork.i_uid;

            MemoryStream memWriter = new MemoryStream();
                ((TypeModel)mySerializer).SerializeWithLengthPrefix(memWriter, message, typeof(GameMessage.Message), PrefixStyle.Fixed32BigEndian, 1);

            // The fixed big-endian prefix written here is the same framing ReadSocket parses.
            Byte[] buffer = memWriter.ToArray();

            theStream.Write(buffer, 0, buffer.Length);
            theStream.Flush();

            // Any send counts as activity and postpones the next ping.
            lastOperationTime = Time.realtimeSinceStartup;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            PvPFlowManager.DebugAction_TrackError(PvPFlowManager.PvPNetError.SEND_EXCEPTION, e.Message);
            EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
        }
    }

    public void SendAuthMessage(string ticket)
    {

        GameMessage.Message message = new GameMessage.Message();
        message.type = GameMessage.Message.MessageType.AUTH;
        message.auth = new GameMessage.Auth();
        message.auth.token = InstanceManager.RequestNetwork.token;
        message.auth.ticket = ticket;
        message.auth.clientBuild = InstanceManager.RequestNetwork.ClientBuild;
        message.auth.version = InstanceManager.RequestNetwork.ClientVersion;
        message.auth.model = SystemInfo.deviceModel;

        // platform
        if (LoginManager.Instance.isExternalAuthenticated() && LoginManager.Instance.hasMergedWithExternal())
        {
            message.auth.platform = LoginManager.Instance.SocialPlatform;
        }
        else
        {
            message.auth.platform = LoginManager.Instance.AnonymousPlatform;
        }

        Instance.Send(message);
    }

    public void SendSearchMessage()
    {

        GameMessage.Message message = new GameMessage.Message();
        message.type = GameMessage.Message.MessageType.SEARCHING;

        Instance.Send(message);
    }

    IEnumerator Receive()
    {

        while (true)
        {
            lock (recieveMutex)
            {
                // Drains every queued message within one frame while holding the lock shared with
                // ReadSocket.
                while (!pauseProcessing && messagesToProcess.Count > 0)
                {
                    // Incoming traffic also resets the ping timer.
                    lastOperationTime = Time.realtimeSinceStartup;
                    GameMessage.Message message = messagesToProcess.Dequeue();
                    if (onRecieve != null) onRecieve(1, message);
                }
            }
            // Resumes once per frame.
            yield return null;
        }
    }

    GameMessage.Message pingMessage;

    void RecieveThreadFunc()
    {
        while (true)
        {
            try
            {
                ReadSocket();
            }
            catch (Exception e)
            {
                Debug.Log("Socket read error: " + e);
                Disconnect();
                readFailed = true;
            }
            // Short sleep so the polling loop does not spin a core.
            Thread.Sleep(1);
        }
    }

    void ReadSocket()
    {
        if (!socketReady) return;

        lock (closeMutex)
        {
            while (theStream != null && theStream.DataAvailable)
            {

                Byte[] result = new Byte[1024];
                // Read may return fewer than 1024 bytes, and one chunk can span the end of one
                // frame and the start of another.
                int count = theStream.Read(result, 0, 1024);
                int add;
                for (add = 0; add < count; add++)
                {
                    // Until four prefix bytes are held, bytes go to protoSize; after that, all go
                    // to incomingData, including the next frame's prefix.
                    if (protoSize.Count < PROTO_SIZE)
                        protoSize.Enqueue(result[add]);
                    else
                        incomingData.Enqueue(result[add]);
                }
            }
        }

        bool saveIncomingData = true;
        while (protoSize.Count >= PROTO_SIZE && saveIncomingData == true)
        {
            // get the leading bytes that represent the proto size.
            // this number has to be converted
            // to big endian systems
            //
            // need to do this in a loop
            // because of the TCP buffer limitation
            byte[] protoSizeBytes = protoSize.ToArray();
            // BitConverter reads in machine order, so the big-endian prefix is reversed for a
            // little-endian machine: bytes 00 00 01 2C become 2C 01 00 00, read as 300.
            Array.Reverse(protoSizeBytes);
            int sizeBytes = BitConverter.ToInt32(protoSizeBytes, 0);
            // A prefix with its top bit set gives a negative value; everything is dropped and the
            // connection closed.
            if (sizeBytes < 0)
            {
                // a negative length means the stream framing is broken
                Debug.Log("Invalid message size received: " + sizeBytes);
                protoSize.Clear();
                incomingData.Clear();
                Disconnect();
                return;
            }

            // If the body is still incomplete, the loop stops and the bytes wait for the next
            // ReadSocket call.
            if (incomingData.Count >= sizeBytes)
            {

                // Only the first sizeBytes bytes are decoded; any bytes after them belong to the
                // next frame.
                MemoryStream ms = new MemoryStream(incomingData.ToArray(), 0, sizeBytes);
                GameMessage.Message message = new GameMessage.Message();
                ((TypeModel)mySerializer).Deserialize(ms, (object)message, typeof(GameMessage.Message));

                // Clear the proto size since we read these bytes already
                protoSize.Clear();

                // Removes the consumed body from the front of the queue.
                for (int index = 0; index < sizeBytes; index++)
                {
                    incomingData.Dequeue();
                }

                //process remaining queued data (has to be here, results of the for)
                while (incomingData.Count > 0 && protoSize.Count < PROTO_SIZE)
                {
                    // Moves the next frame's prefix out of the body queue; with 310 bytes for a
                    // 300-byte body, 10 remain, 4 go here and 6 stay as the next body.
                    protoSize.Enqueue(incomingData.Dequeue());
                }

                // Queued under recieveMutex because the Receive coroutine reads this queue on the
                // main thread.
                lock (recieveMutex)
                {
                    messagesToProcess.Enqueue(message);
                }
            }
            else
            {
                saveIncomingData = false;
            }
        }
    }

    void ShareEvent(int type, GameMessage.Message msg)
    {
        switch (type)
        {
            // Receive always passes 1, so every message reaches onRecieveMessage.
            case 1:
                if (onRecieveMessage != null)
                {
                    onRecieveMessage(msg);
                }
                break;
        }

        if (msg.type == GameMessage.Message.MessageType.SYNC)
        {
            // The ping value from a SYNC is shown on the debug console only in debug builds.
            if(Config.GetMode() == BuildSettings.EBuildMode.DEBUG)
            {
                DebugConsole.Instance.LogPing = msg.sync.ping;
            }

            // SYNC and PING messages are sent back as received, with setUser false so their userId
            // stays unchanged.
            Send(msg, false);
        }
        else if (msg.type == GameMessage.Message.MessageType.PING)
        {
            Send(msg, false);
        }
    }
}
