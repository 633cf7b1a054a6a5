// Stand-in for the online lobby and game server: one port on this machine, one text line a
// message (shared/DESIGN.md). The lobby answers FIND with the machine, which is this same port;
// the machine pairs two players a room and sends both their latest keys about 60 times a second.
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : GameConfigs.LobbyPort;
Dictionary<string, List<Seat>> rooms = new Dictionary<string, List<Seat>>();
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => Serve(client)) { IsBackground = true }.Start();
}

void Serve(TcpClient client)
{
    List<Seat> room = null;
    string code = null;
    try
    {
        StreamReader reader = new StreamReader(client.GetStream());
        Seat me = new Seat { Client = client, Writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
        string[] words = reader.ReadLine().Split(' ');
        lock (rooms)
        {
            code = words[3];
            if (words[0] == "FIND")
            {
                // An empty code makes a new room.
                if (code.Length == 0)
                {
                    do
                    {
                        code = Random.Shared.Next(100000, 1000000).ToString();
                    }
                    while (rooms.ContainsKey(code));
                    rooms[code] = new List<Seat>();
                }
                me.Writer.WriteLine(rooms.ContainsKey(code) ? "MACHINE " + code + " 127.0.0.1 " + port : "ERROR _MESSAGE_ROOM_NOT_FOUND");
                return;
            }
            if (!rooms.TryGetValue(code, out List<Seat> found) || found.Count == 2)
            {
                me.Writer.WriteLine(found == null ? "LOGIN_FAILED _MESSAGE_ROOM_NOT_FOUND" : "LOGIN_FAILED _MESSAGE_ROOM_FULL");
                return;
            }
            room = found;
            room.Add(me);
            foreach (Seat seat in room)
            {
                seat.Writer.WriteLine(room.Count == 2 ? "STATUS ST_READY" : "STATUS ST_WAITING");
            }
        }
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            words = line.Split(' ');
            lock (rooms)
            {
                if (words[0] == "INPUT")
                {
                    me.Keys = words[1];
                }
                else if (words[0] == "READY" && !me.Ready)
                {
                    me.Ready = true;
                    if (room.Count == 2 && room.All(seat => seat.Ready))
                    {
                        new Thread(() => Frames(room)) { IsBackground = true }.Start();
                    }
                }
            }
        }
    }
    catch (Exception)
    {
    }
    // A player who leaves closes the room and the other's connection.
    lock (rooms)
    {
        if (room != null)
        {
            rooms.Remove(code);
            room.ForEach(seat => seat.Client.Close());
            room.Clear();
        }
        client.Close();
    }
}

// The first in is player 1. Ends when the room is closed or a player can't be reached.
void Frames(List<Seat> room)
{
    while (true)
    {
        lock (rooms)
        {
            try
            {
                room.ForEach(seat => seat.Writer.WriteLine("FRAME " + room[0].Keys + " " + room[1].Keys));
            }
            catch (Exception)
            {
                return;
            }
        }
        Thread.Sleep(16);
    }
}

class Seat
{
    public TcpClient Client;
    public StreamWriter Writer;
    public string Keys = new string('0', 24);
    public bool Ready;
}
