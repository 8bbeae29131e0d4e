// Stand-in for the Photon cloud: rooms, the lobby's room list and event relay on loopback, one JSON message a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public static class RoomServer
{
    class Peer
    {
        public StreamWriter Writer;
        public Room Room;
        public int Actor;
        public string Nick;
        public bool InLobby;
    }

    class Room
    {
        public string Name;
        public int MaxPlayers, LastActor;
        public bool IsOpen, IsVisible;
        public readonly List<Peer> Players = new List<Peer>();
        public readonly List<(int Actor, string Line)> Kept = new List<(int, string)>();
    }

    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    static readonly List<Peer> peers = new List<Peer>();

    public static void Main(string[] args)
    {
        Console.WriteLine("Room server on 127.0.0.1:" + Start(args.Length > 0 ? int.Parse(args[0]) : 5055));
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on the port (0: any free one) and returns it.</summary>
    public static int Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var peer = new Peer { Writer = new StreamWriter(stream) { AutoFlush = true } };
        lock (rooms)
        {
            peers.Add(peer);
        }
        try
        {
            var reader = new StreamReader(stream);
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                lock (rooms)
                {
                    Handle(peer, JsonNode.Parse(line).AsObject());
                }
            }
        }
        catch (IOException)
        {
        }
        lock (rooms)
        {
            Leave(peer);
            peers.Remove(peer);
        }
    }

    static void Send(Peer peer, JsonObject message) => Send(peer, message.ToJsonString());

    static void Send(Peer peer, string line)
    {
        try
        {
            peer.Writer.WriteLine(line);
        }
        catch (IOException)
        {
        }
    }

    static void Handle(Peer peer, JsonObject m)
    {
        var name = (string)m["room"];
        var room = rooms.GetValueOrDefault(name ?? "");
        peer.Nick = (string)m["nick"];
        switch ((string)m["op"])
        {
            case "lobby":
                peer.InLobby = true;
                Send(peer, new JsonObject { ["ev"] = "lobby" });
                SendRooms(peer);
                break;
            case "create" when room != null:
                Fail(peer, "create", "A room named " + name + " exists");
                break;
            case "create":
                rooms[name] = new Room { Name = name, MaxPlayers = (int)m["max"], IsOpen = (bool)m["open"], IsVisible = (bool)m["visible"] };
                Join(peer, rooms[name]);
                break;
            // A MaxPlayers of 0 means no limit in Photon, but here it makes every join fail, and
            // random joins never pick such a room.
            case "join" when room == null || !room.IsOpen || room.Players.Count >= room.MaxPlayers:
                Fail(peer, "join", "Room " + name + " is missing, full or closed");
                break;
            case "join":
                Join(peer, room);
                break;
            case "random":
                room = rooms.Values.FirstOrDefault(r => r.IsOpen && r.IsVisible && r.Players.Count < r.MaxPlayers);
                if (room == null)
                {
                    Fail(peer, "random", "No open room with space");
                }
                else
                {
                    Join(peer, room);
                }
                break;
            case "leave":
                Leave(peer);
                Send(peer, new JsonObject { ["ev"] = "left" });
                break;
            case "ev" when peer.Room != null:
                m["from"] = peer.Actor;
                var line = m.ToJsonString();
                if ((bool)m["keep"])
                {
                    peer.Room.Kept.Add((peer.Actor, line));
                }
                foreach (var other in peer.Room.Players.Where(p => p != peer))
                {
                    Send(other, line);
                }
                break;
        }
    }

    static void Fail(Peer peer, string op, string message) => Send(peer, new JsonObject { ["ev"] = "failed", ["failed"] = op, ["message"] = message });

    static void Join(Peer peer, Room room)
    {
        peer.Actor = ++room.LastActor;
        peer.Room = room;
        peer.InLobby = false;
        foreach (var other in room.Players)
        {
            Send(other, new JsonObject { ["ev"] = "entered", ["actor"] = peer.Actor, ["nick"] = peer.Nick });
        }
        room.Players.Add(peer);
        var list = new JsonArray(room.Players.Select(p => (JsonNode)new JsonObject { ["actor"] = p.Actor, ["nick"] = p.Nick }).ToArray());
        Send(peer, new JsonObject { ["ev"] = "joined", ["actor"] = peer.Actor, ["players"] = list });
        foreach (var kept in room.Kept)
        {
            Send(peer, kept.Line);
        }
        LobbyChanged();
    }

    static void Leave(Peer peer)
    {
        var room = peer.Room;
        if (room == null)
        {
            return;
        }
        peer.Room = null;
        room.Players.Remove(peer);
        room.Kept.RemoveAll(k => k.Actor == peer.Actor);
        foreach (var other in room.Players)
        {
            Send(other, new JsonObject { ["ev"] = "playerleft", ["actor"] = peer.Actor });
        }
        if (room.Players.Count == 0)
        {
            rooms.Remove(room.Name);
        }
        LobbyChanged();
    }

    static void LobbyChanged()
    {
        foreach (var peer in peers.Where(p => p.InLobby))
        {
            SendRooms(peer);
        }
    }

    static void SendRooms(Peer peer)
    {
        // Each update carries the full list of visible rooms, whereas PUN's lobby sends only
        // changed rooms and flags removed ones.
        var list = rooms.Values.Where(r => r.IsVisible).Select(r => (JsonNode)new JsonObject { ["name"] = r.Name, ["count"] = r.Players.Count, ["max"] = r.MaxPlayers });
        Send(peer, new JsonObject { ["ev"] = "rooms", ["rooms"] = new JsonArray(list.ToArray()) });
    }
}
