/*
 * Connects to the game server given by the lobby and exchanges one text line per message. The
 * connect continuation and the blocking read loop run off the main thread, so they only enqueue.
 * Events wait in a locked queue until Update hands them to the listeners that asked for them.
 * Frames wait until NextFrame takes them. Both queues are locked because two threads touch them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using proto.msg_system;

/// <summary>
/// The connection to the online game server, one text line a message. A reading thread queues
/// the events, which reach the listeners on the main thread, and the frames, which the updater
/// takes.
/// </summary>
public class MultiplayerManager : MonoBehaviour
{
    private static MultiplayerManager instance;
    /// <summary>
    /// Keyed by the listener delegate, so adding the same listener again replaces its event list.
    /// </summary>
    private Dictionary<Action<MultiEvent, object>, MultiEvent[]> listeners = new Dictionary<Action<MultiEvent, object>, MultiEvent[]>();
    private Queue<KeyValuePair<MultiEvent, object>> events = new Queue<KeyValuePair<MultiEvent, object>>();
    private Queue<byte[][]> frames = new Queue<byte[][]>();
    private TcpClient client;
    private StreamWriter writer;
    private string roomCode;

    public static MultiplayerManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("MultiplayerManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MultiplayerManager>();
            }
            return instance;
        }
    }

    public void addListeners(Action<MultiEvent, object> listener, params MultiEvent[] multiEvents)
    {
        listeners[listener] = multiEvents;
    }

    public void removeListener(Action<MultiEvent, object> listener)
    {
        listeners.Remove(listener);
    }

    public void onLoobyResult(Machine machine)
    {
        roomCode = machine.code;
        // The room code is stored first because sendLogin sends it once the connection is up.
        Raise(MultiEvent.CONNECTING, null);
        TcpClient tcp = new TcpClient();
        // Recorded before connecting so that Read can tell whether this connection is still the
        // current one.
        client = tcp;
        tcp.ConnectAsync(machine.host, machine.port).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Raise(MultiEvent.CONNECTION_FAILED, null);
                return;
            }
            // AutoFlush sends each line as soon as it is written.
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            Raise(MultiEvent.CONNECTION_SUCCESS, null);
            // Blocks the continuation's thread until the server closes the stream or an IO error
            // occurs.
            Read(tcp);
        });
    }

    private void Read(TcpClient tcp)
    {
        try
        {
            StreamReader reader = new StreamReader(tcp.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                if (words[0] == "STATUS")
                {
                    Raise(MultiEvent.STATUS_CHANGED, new MachineStatus { status = (MachineStatusCode)Enum.Parse(typeof(MachineStatusCode), words[1]) });
                }
                else if (words[0] == "LOGIN_FAILED")
                {
                    Raise(MultiEvent.LOGIN_FAILED, words[1]);
                }
                else if (words[0] == "FRAME")
                {
                    lock (frames)
                    {
                        // "FRAME <hex> <hex>" holds the keys of the two players for one frame,
                        // decoded from hexadecimal.
                        frames.Enqueue(new[] { Convert.FromHexString(words[1]), Convert.FromHexString(words[2]) });
                    }
                }
            }
        }
        catch (IOException)
        {
        }
        // A connection closed by Disconnect is not reported as lost.
        if (client == tcp)
        {
            // Also skipped when a newer connection has since replaced this one.
            Raise(MultiEvent.CONNECTION_LOST, null);
        }
    }

    /// <summary>
    /// The players' keys of the next frame from the server, or null when none has come.
    /// </summary>
    public byte[][] NextFrame()
    {
        lock (frames)
        {
            // Frames come out in the order they arrived.
            return frames.Count > 0 ? frames.Dequeue() : null;
        }
    }

    public void sendLogin(string game, int version)
    {
        Send("LOGIN " + game + " " + version + " " + roomCode);
    }

    public void sendReady()
    {
        Send("READY");
    }

    public void sendInput(byte[] keys)
    {
        // Keys go out as one hexadecimal word, matching how FRAME lines are read.
        Send("INPUT " + Convert.ToHexString(keys));
    }

    /// <summary>
    /// Closes the connection without reporting it as lost; the dialog that calls this passes false.
    /// </summary>
    public void Disconnect(bool notify)
    {
        TcpClient tcp = client;
        // Cleared before closing, so the read loop, woken by the close, sees another client and
        // raises no CONNECTION_LOST.
        client = null;
        if (tcp != null)
        {
            tcp.Close();
        }
        lock (frames)
        {
            // Drops any frames left from the closed session.
            frames.Clear();
        }
    }

    private void Send(string line)
    {
        try
        {
            writer.WriteLine(line);
        }
        catch (Exception)
        {
        }
    }

    private void Raise(MultiEvent e, object data)
    {
        lock (events)
        {
            // Called from both the main thread and the network thread, hence the lock.
            events.Enqueue(new KeyValuePair<MultiEvent, object>(e, data));
        }
    }

    void Update()
    {
        while (true)
        {
            KeyValuePair<MultiEvent, object> e;
            lock (events)
            {
                if (events.Count == 0)
                {
                    // Returns as soon as the queue is empty, so events raised during dispatch are
                    // handled in the same frame.
                    return;
                }
                e = events.Dequeue();
            }
            // A copy is iterated so that listeners can add or remove listeners while being called.
            foreach (KeyValuePair<Action<MultiEvent, object>, MultiEvent[]> listener in new List<KeyValuePair<Action<MultiEvent, object>, MultiEvent[]>>(listeners))
            {
                // Only listeners registered for this event get it.
                if (Array.IndexOf(listener.Value, e.Key) >= 0)
                {
                    listener.Key(e.Key, e.Value);
                }
            }
        }
    }
}
