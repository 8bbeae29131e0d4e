// Stand-in for the PUN 2 client: talks to the room server stand-in, one JSON message a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        static readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
        static readonly SortedDictionary<int, Player> players = new SortedDictionary<int, Player>();
        static StreamWriter writer;
        static bool connectedNext;
        static int lastViewId;

        public static bool AutomaticallySyncScene { get; set; }
        public static bool IsMessageQueueRunning { get; set; } = true;
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;
        public static Player LocalPlayer { get; } = new Player();
        public static Player[] PlayerList => players.Values.ToArray();
        /// <summary>
        /// The master here is whoever has the lowest actor number in the player list, not a master
        /// client assigned by the server. Outside a room the list is empty, so this is false.
        /// </summary>
        public static bool IsMasterClient => players.Count > 0 && players.Keys.First() == LocalPlayer.ActorNumber;

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        public static bool ConnectUsingSettings()
        {
            if (writer != null)
            {
                return false;
            }
            // The host:port address comes from the PHOTON_SERVER variable and defaults to loopback
            // port 5055, instead of PUN's settings asset. The stub connects synchronously, and
            // OnConnectedToMaster follows at the next Dispatch.
            var address = (Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055").Split(':');
            try
            {
                var stream = new TcpClient(address[0], int.Parse(address[1])).GetStream();
                writer = new StreamWriter(stream) { AutoFlush = true };
                new Thread(() => Receive(new StreamReader(stream))) { IsBackground = true }.Start();
            }
            catch (SocketException e)
            {
                NetworkClientState = ClientState.Disconnected;
                Debug.LogError(e.Message);
                return false;
            }
            var handler = new GameObject("PhotonMono");
            handler.AddComponent<PhotonHandler>();
            Object.DontDestroyOnLoad(handler);
            connectedNext = true;
            return true;
        }

        static void Receive(StreamReader reader)
        {
            try
            {
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    inbox.Enqueue(JsonNode.Parse(line).AsObject());
                }
            }
            catch (IOException)
            {
            }
        }

        static void Send(string op, JsonObject message)
        {
            message["op"] = op;
            message["nick"] = NickName;
            writer?.WriteLine(message.ToJsonString());
        }

        static void Raise(string ev, JsonObject message, bool keep = false)
        {
            message["ev"] = ev;
            message["keep"] = keep;
            Send("ev", message);
        }

        public static void JoinLobby()
        {
            Send("lobby", new JsonObject());
        }

        public static void CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            // This reads roomOptions directly, so it must not be null, whereas PUN accepts null
            // and uses defaults; typedLobby is ignored.
            Send("create", new JsonObject { ["room"] = roomName, ["max"] = roomOptions.MaxPlayers, ["open"] = roomOptions.IsOpen, ["visible"] = roomOptions.IsVisible });
        }

        public static void JoinRoom(string roomName)
        {
            Send("join", new JsonObject { ["room"] = roomName });
        }

        public static void JoinRandomRoom()
        {
            Send("random", new JsonObject());
        }

        public static void LeaveRoom()
        {
            Send("leave", new JsonObject());
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            // Unlike PUN, which refuses to instantiate outside a room, this never checks that a
            // room was joined.
            var id = LocalPlayer.ActorNumber * 1000 + ++lastViewId;
            Raise("inst", new JsonObject { ["prefab"] = prefabName, ["pos"] = Wire(position), ["rot"] = Wire(rotation), ["id"] = id }, true);
            return Spawn(prefabName, position, rotation, id, LocalPlayer);
        }

        static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int id, Player owner)
        {
            var go = Object.Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
            var view = go.GetComponent<PhotonView>();
            view.ViewID = id;
            view.Owner = owner;
            return go;
        }

        public static void LoadLevel(string levelName)
        {
            IsMessageQueueRunning = false;
            SceneManager.LoadScene(levelName);
            // The master raises the load event even when its own AutomaticallySyncScene is off,
            // and only receivers check the flag; PUN syncs the scene only when the master has it
            // set.
            if (IsMasterClient)
            {
                Raise("load", new JsonObject { ["scene"] = levelName });
            }
        }

        internal static void Rpc(PhotonView view, string methodName, object[] parameters)
        {
            Raise("rpc", new JsonObject { ["id"] = view.ViewID, ["method"] = methodName, ["args"] = new JsonArray((parameters ?? new object[0]).Select(Wire).ToArray()) });
        }

        static JsonNode Wire(object value)
        {
            switch (value)
            {
                case Vector3 v: return new JsonArray(v.x, v.y, v.z);
                case Quaternion q: return new JsonArray(q.x, q.y, q.z, q.w);
                // Any other type becomes null, so values such as byte, double or arrays arrive as
                // null, though PUN serializes them.
                case int or Enum: return new JsonObject { ["i"] = Convert.ToInt32(value) };
                case string s: return s;
                case float f: return f;
                case bool b: return b;
                default: return null;
            }
        }

        static object Unwire(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                case JsonArray a when a.Count == 3: return new Vector3((float)a[0], (float)a[1], (float)a[2]);
                case JsonArray a: return new Quaternion((float)a[0], (float)a[1], (float)a[2], (float)a[3]);
                case JsonObject o: return (int)o["i"];
            }
            var kind = node.GetValueKind();
            return kind == JsonValueKind.String ? (string)node : kind == JsonValueKind.Number ? (float)node : (object)(bool)node;
        }

        static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var target in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
            {
                call(target);
            }
        }

        internal static void Dispatch()
        {
            if (connectedNext)
            {
                connectedNext = false;
                NetworkClientState = ClientState.ConnectedToMasterServer;
                Callback(c => c.OnConnectedToMaster());
            }
            while (IsMessageQueueRunning && !connectedNext && inbox.TryDequeue(out var message))
            {
                Handle(message);
            }
            if (!IsMessageQueueRunning)
            {
                return;
            }
            // State goes out on every Dispatch, from every IPunObservable on the object, rather
            // than at PUN's serialization rate from the view's observed list.
            foreach (var view in Object.FindObjectsOfType<PhotonView>().Where(v => v.Owner == LocalPlayer))
            {
                var stream = Observe(view, new PhotonStream(true, new List<object>()));
                if (stream.values.Count > 0)
                {
                    Raise("ser", new JsonObject { ["id"] = view.ViewID, ["values"] = new JsonArray(stream.values.Select(Wire).ToArray()) });
                }
            }
        }

        static PhotonStream Observe(PhotonView view, PhotonStream stream)
        {
            foreach (var observed in view.gameObject.GetComponents<IPunObservable>())
            {
                observed.OnPhotonSerializeView(stream, new PhotonMessageInfo());
            }
            return stream;
        }

        static Player AddPlayer(JsonNode p)
        {
            var actor = (int)p["actor"];
            return players[actor] = actor == LocalPlayer.ActorNumber ? LocalPlayer : new Player { ActorNumber = actor, NickName = (string)p["nick"] };
        }

        static void Handle(JsonObject m)
        {
            var from = players.GetValueOrDefault((int?)m["from"] ?? (int?)m["actor"] ?? 0);
            var view = Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == ((int?)m["id"] ?? -1));
            switch ((string)m["ev"])
            {
                case "lobby":
                    NetworkClientState = ClientState.JoinedLobby;
                    Callback(c => c.OnJoinedLobby());
                    break;
                case "rooms":
                    var rooms = m["rooms"].AsArray().Select(r => new RoomInfo { Name = (string)r["name"], PlayerCount = (int)r["count"], MaxPlayers = (int)r["max"] }).ToList();
                    Callback(c => c.OnRoomListUpdate(rooms));
                    break;
                case "failed":
                    NetworkClientState = ClientState.ConnectedToMasterServer;
                    var (op, text) = ((string)m["failed"], (string)m["message"]);
                    Callback(c => (op == "create" ? c.OnCreateRoomFailed : op == "join" ? c.OnJoinRoomFailed : (Action<short, string>)c.OnJoinRandomFailed)(1, text));
                    break;
                case "joined":
                    LocalPlayer.ActorNumber = (int)m["actor"];
                    foreach (var p in m["players"].AsArray())
                    {
                        AddPlayer(p);
                    }
                    NetworkClientState = ClientState.Joined;
                    Callback(c => c.OnJoinedRoom());
                    break;
                case "entered":
                    var entered = AddPlayer(m);
                    Callback(c => c.OnPlayerEnteredRoom(entered));
                    break;
                case "playerleft":
                    players.Remove(from.ActorNumber);
                    foreach (var copy in Object.FindObjectsOfType<PhotonView>().Where(v => v.Owner == from))
                    {
                        Object.Destroy(copy.gameObject);
                    }
                    Callback(c => c.OnPlayerLeftRoom(from));
                    break;
                case "left":
                    players.Clear();
                    Callback(c => c.OnLeftRoom());
                    connectedNext = true;
                    break;
                case "inst":
                    Spawn((string)m["prefab"], (Vector3)Unwire(m["pos"]), (Quaternion)Unwire(m["rot"]), (int)m["id"], from);
                    break;
                case "rpc" when view != null:
                    var args = m["args"].AsArray().Select(Unwire).ToArray();
                    foreach (var target in view.gameObject.GetComponents<MonoBehaviour>())
                    {
                        var method = target.GetType().GetMethod((string)m["method"], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (method != null && method.IsDefined(typeof(PunRPC)))
                        {
                            method.Invoke(target, args);
                        }
                    }
                    break;
                case "ser" when view != null:
                    Observe(view, new PhotonStream(false, m["values"].AsArray().Select(Unwire).ToList()));
                    break;
                case "load" when AutomaticallySyncScene:
                    IsMessageQueueRunning = false;
                    SceneManager.LoadScene((string)m["scene"]);
                    break;
            }
        }
    }

    class PhotonHandler : MonoBehaviour
    {
        void Update()
        {
            PhotonNetwork.Dispatch();
        }
    }
}
