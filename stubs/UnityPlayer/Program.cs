// Stand-in for the Unity player: builds the scenes and prefabs in code, runs the frames and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static long frames;

    public static void Main()
    {
        Register();
        SceneManager.LoadScene("Lobby");
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted)
        {
            if (!lines.TryTake(out var line))
            {
                Tick();
            }
            else if (line == "quit")
            {
                break;
            }
            else
            {
                Execute(line);
            }
        }
    }

    /// <summary>One frame, at 60 frames a second of real time.</summary>
    public static void Tick()
    {
        PlayerLoop.Frame();
        frames++;
        var due = TimeSpan.FromSeconds(frames / 60.0) - clock.Elapsed;
        if (due > TimeSpan.Zero)
        {
            Thread.Sleep(due);
        }
    }

    public static void Execute(string line)
    {
        var words = line.Split(' ', 2);
        var rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "type":
                var field = rest.Split(' ', 2);
                Find(field[0]).GetComponent<InputField>().text = field.Length > 1 ? field[1] : "";
                break;
            case "click":
            case "hover":
                (PlayerLoop.Pointer, PlayerLoop.Click) = (rest == "" ? null : Find(rest), words[0] == "click");
                break;
            case "down":
                PlayerLoop.Held.Add(Enum.Parse<KeyCode>(rest));
                PlayerLoop.Down.Add(Enum.Parse<KeyCode>(rest));
                break;
            case "up":
                PlayerLoop.Held.Remove(Enum.Parse<KeyCode>(rest));
                PlayerLoop.Up.Add(Enum.Parse<KeyCode>(rest));
                break;
            case "mouse":
                PlayerLoop.MouseX = float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "wait":
                for (int i = 1; i < float.Parse(rest, CultureInfo.InvariantCulture) * 60; i++)
                {
                    Tick();
                }
                break;
            case "show":
                Console.WriteLine("scene " + PlayerLoop.Scene);
                Console.WriteLine("cursor visible=" + Cursor.visible + " lock=" + Cursor.lockState);
                PlayerLoop.Labels.ForEach(label => Console.WriteLine("gui " + label));
                foreach (var root in PlayerLoop.Objects.Where(go => go.transform.parent == null))
                {
                    Show(root, "");
                }
                Console.WriteLine("end show");
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        Tick();
    }

    /// <summary>The active object that shows this text, else the one of this name.</summary>
    static GameObject Find(string label)
    {
        var found = PlayerLoop.Objects.FirstOrDefault(go => go.GetComponent<Text>()?.text == label) ?? PlayerLoop.Objects.FirstOrDefault(go => go.name == label);
        if (found == null)
        {
            Console.WriteLine("nothing shows " + label);
        }
        return found;
    }

    static void Show(GameObject go, string indent)
    {
        var line = indent + go.name + " " + go.transform.position;
        var text = go.GetComponent<Text>();
        line += text != null ? " \"" + text.text + "\" " + text.color : "";
        line += go.GetComponent<InputField>() is InputField field ? " [" + field.text + "]" : "";
        line += go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI tmp ? " \"" + tmp.text + "\"" : "";
        line += go.GetComponent<Animator>() is Animator animator ? " {" + string.Join(" ", animator.TrueBools) + "}" : "";
        Console.WriteLine(line);
        for (int i = 0; i < go.transform.childCount; i++)
        {
            if (go.transform.GetChild(i).gameObject.activeSelf)
            {
                Show(go.transform.GetChild(i).gameObject, indent + "  ");
            }
        }
    }

    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static Text Label(string name, Transform parent, string text)
    {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button MakeButton(string label, Transform parent, Action onClick)
    {
        var button = Make(label + " Button", parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        Label("Text", button.transform, label);
        return button;
    }

    static GameObject Menu(string name, Transform parent, params (string Label, Action OnClick)[] buttons)
    {
        var menu = Make(name, parent);
        foreach (var (label, onClick) in buttons)
        {
            MakeButton(label, menu.transform, onClick);
        }
        menu.SetActive(false);
        return menu;
    }

    static void SceneBasics()
    {
        var camera = Make("Main Camera", null, 0, 3, -5);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<FollowCam>();
        Make("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
    }

    static Area Piece(string name, bool start, params float[] doorAngles)
    {
        return PlayerLoop.Prefab(() =>
        {
            var go = Make(name);
            go.layer = LayerMask.NameToLayer("Area");
            var area = start ? go.AddComponent<StartArea>() : go.AddComponent<Area>();
            go.AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
            Make("Floor", go.transform).AddComponent<BoxCollider>().size = new Vector3(10, 0.2f, 10);
            area.doorways = doorAngles.Select(angle =>
            {
                var doorway = Make("Doorway", go.transform);
                doorway.transform.localRotation = Quaternion.Euler(0, angle, 0);
                doorway.transform.localPosition = doorway.transform.localRotation * new Vector3(0, 0, 5);
                return doorway.AddComponent<Doorway>();
            }).ToArray();
            return area;
        });
    }

    /// <summary>Registers the prefabs and the scenes Lobby, WaitingRoom and Stage1.</summary>
    public static void Register()
    {
        PlayerLoop.Resources["Bullet"] = PlayerLoop.Prefab(() => Make("Bullet"));
        PlayerLoop.Resources["Player"] = PlayerLoop.Prefab(() =>
        {
            var go = Make("Player");
            go.tag = "player";
            go.AddComponent<PhotonView>();
            var player = go.AddComponent<PlayerCtrl>();
            go.AddComponent<AudioSource>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>();
            Make("LookAt_DM", go.transform, 0, 1, 0);
            Make("PlayerModel", go.transform).AddComponent<Animator>();
            player.LunchPos = Make("LunchPos", go.transform, 0, 0.5f, 0.5f).transform;
            player.nickName = Make("nickname", go.transform, 0, 1.5f, 0).AddComponent<TextMeshProUGUI>();
            player.hpBar = Make("hp bar", go.transform, 0, 1.7f, 0).AddComponent<Image>();
            player.fireSfx = new AudioClip { name = "fire" };
            return go;
        });
        var roomItem = PlayerLoop.Prefab(() =>
        {
            var go = Make("RoomItem");
            go.tag = "ROOM_ITEM";
            go.AddComponent<Button>();
            var data = go.AddComponent<RoomData>();
            data.textRoomName = Label("RoomName", go.transform, "");
            data.textConnectInfo = Label("ConnectInfo", go.transform, "");
            return go;
        });
        var playerInfoItem = PlayerLoop.Prefab(() =>
        {
            var go = Make("PlayerInfoItem");
            go.AddComponent<PlayerText>().playerNameText = go.AddComponent<Text>();
            return go;
        });
        var pieces = new[]
        {
            Piece("StartArea", true, 0, 90, 180, 270), Piece("EndArea", false, 0), Piece("DeadEndArea", false, 0), Piece("I_Area", false, 0, 180),
            Piece("L_Area", false, 0, 90), Piece("Plus_Area", false, 0, 90, 180, 270), Piece("T_Area", false, 0, 90, 270)
        };

        PlayerLoop.Scenes["Lobby"] = () =>
        {
            Make("EventSystemSpawner").AddComponent<EventSystemSpawner>();
            var canvas = Make("Canvas").transform;
            var init = Make("PhotonInit").AddComponent<PhotonInit>();
            init.userId = Make("UserId", canvas).AddComponent<InputField>();
            init.roomId = Make("RoomId", canvas).AddComponent<InputField>();
            init.scrollContents = Make("ScrollContents", canvas);
            init.roomItem = roomItem;
            foreach (var (label, onClick) in new (string, Action)[] { ("Join Random Room", init.OnClickJoinRandomRoom), ("Make Room", init.OnClickMakeRoom) })
            {
                var button = MakeButton(label, canvas, onClick);
                var transition = button.transform.GetChild(0).gameObject.AddComponent<TextButtonTransition>();
                transition.Selectable = button;
            }
            Label("Hint", canvas, "Type a name and a room, then make or join one").gameObject.AddComponent<OnStartDelete>();
        };
        PlayerLoop.Scenes["WaitingRoom"] = () =>
        {
            SceneBasics();
            Make("Floor").AddComponent<BoxCollider>().size = new Vector3(20, 0.2f, 20);
            var canvas = Make("Canvas");
            var ui = canvas.AddComponent<UiManager>();
            var managerObject = Make("WatingRoomManager");
            managerObject.AddComponent<PhotonView>().ViewID = 1;
            var manager = managerObject.AddComponent<WatingRoomManager>();
            manager.PlayerListParent = Make("PlayerList", canvas.transform);
            manager.PlayerInfoItem = playerInfoItem;
            manager.EscMenu = Menu("EscMenu", canvas.transform, ("Exit", manager.OnClickExitButton));
            manager.ReadyMenu = ui.ReadyMenu = Menu("ReadyMenu", canvas.transform, ("Ready", ui.OnClickReady), ("Cancel", manager.OnClickCancel));
            ui.manager = managerObject;
            var gate = Make("Gate", null, 0, 1, 5);
            gate.AddComponent<BoxCollider>().size = new Vector3(4, 2, 1);
            gate.AddComponent<GateEvent>().manager = canvas;
        };
        PlayerLoop.Scenes["Stage1"] = () =>
        {
            SceneBasics();
            var manager = Make("Stage1_Manager").AddComponent<Stage1_Manager>();
            manager.EscMenu = Menu("EscMenu", Make("Canvas").transform, ("Exit", manager.OnClickExitButton));
            var map = Make("MapGenerator").AddComponent<MapGenerator>();
            (map.StartAreaPrefabs, map.EndAreaPrefabs, map.DeadEndAreaPrefabs, map.I_AreaPrefabs) = (pieces[0], pieces[1], pieces[2], pieces[3]);
            (map.L_AreaPrefabs, map.Plus_AreaPrefabs, map.T_AreaPrefabs) = (pieces[4], pieces[5], pieces[6]);
        };
    }
}
