/*
 * End-to-end tests play lobby, waiting room and stage scenarios through two client processes and
 * assert on their screen dumps. The last two tests instead run the game in this process through
 * Program and PlayerLoop. Enter types a user and room id, clicks a lobby button and waits until
 * the user is listed in WaitingRoom. InRoom first waits for one client to make a room and only
 * then lets a second client join at random. Dispose stops every client after each test.
 */
using System.Linq;
using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests : System.IDisposable
{
    /// <summary>
    /// These are the colours as they appear in dumps: a ready player's name shows Green and a
    /// player who is not ready shows White.
    /// </summary>
    const string White = "RGBA(1.000, 1.000, 1.000, 1.000)", Green = "RGBA(0.000, 1.000, 0.000, 1.000)";

    static void Enter(Client client, string user, string room, string button)
    {
        client.Send("type UserId " + user, "type RoomId " + room, "click " + button);
        client.Expect("scene WaitingRoom", "\"" + user + "\"");
    }

    static (Client, Client) InRoom(string room)
    {
        var (a, b) = (new Client(), new Client());
        Enter(a, "Ann", room, "Make Room");
        Enter(b, "Bob", room, "Join Random Room");
        return (a, b);
    }

    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so no client process
    /// outlives its test.
    /// </summary>
    public void Dispose() => Client.StopAll();

    [Fact]
    public void LobbyConnectsAndJoinsTheLobby()
    {
        var a = new Client();
        a.Expect("scene Lobby", "gui JoinedLobby");
        Assert.Contains("Joined Lobby !", a.Output);
    }

    [Fact]
    public void MakeRoomLoadsTheWaitingRoomWithTheOwnPlayer()
    {
        var a = new Client();
        Enter(a, "Ann", "Made", "Make Room");
        a.Expect("PlayerInfoItem(Clone) (0.00, 0.00, 0.00) \"Ann\" " + White, "Player(Clone) (0.00, 1.00, 0.00)", "nickname (0.00, 2.50, 0.00) \"Ann\"", "cursor visible=False lock=Locked");
    }

    [Fact]
    public void JoinRandomRoomCreatesTheRoomWhenNoneIsFreeAndJoinsAFreeOne()
    {
        var a = new Client();
        var b = new Client();
        // With no free room, joining at random creates a room named by the typed RoomId. The
        // second client then sees that room in its list, and its own RoomId "Other" is not used
        // because a free room exists.
        Enter(a, "Ann", "Fallback", "Join Random Room");
        b.Expect("\"Fallback\"");
        Enter(b, "Bob", "Other", "Join Random Room");
        b.Expect("\"Ann\"");
    }

    [Fact]
    public void RoomListShowsRoomsAndJoinsTheClickedOne()
    {
        var a = new Client();
        var b = new Client();
        Enter(a, "Ann", "Listed", "Make Room");
        // Each room list entry shows the room name and its occupancy, one of four places.
        b.Expect("RoomName (0.00, 0.00, 0.00) \"Listed\"", "ConnectInfo (0.00, 0.00, 0.00) \"(1/4)\"");
        b.Send("type UserId Bob", "click Listed");
        b.Expect("scene WaitingRoom", "\"Ann\"", "\"Bob\"");
        a.Expect("\"Bob\"");
    }

    [Fact]
    public void WaitingRoomGateReadyAndAllReadyLoadsStage1()
    {
        var (a, b) = InRoom("Ready");
        // Walking forward for half a second opens ReadyMenu and frees the cursor, confining it to
        // the window.
        a.Send("down W", "wait 0.5", "up W");
        a.Expect("ReadyMenu", "cursor visible=True lock=Confined");
        a.Send("click Cancel");
        // Cancel closes the menu and hides and locks the cursor again.
        Assert.DoesNotContain("ReadyMenu", a.Expect("cursor visible=False lock=Locked"));
        b.Send("down W", "wait 0.5", "up W", "click Ready");
        a.Expect("\"Bob\" " + Green, "\"Ann\" " + White);
        b.Expect("\"Bob\" " + Green, "\"Ann\" " + White);
        // The player steps back and forward again so that ReadyMenu reopens; once both players are
        // ready, Stage1 loads on both clients.
        a.Send("down S", "wait 1", "up S", "down W", "wait 1", "up W", "click Ready");
        foreach (var client in new[] { a, b })
        {
            var screen = client.Expect("scene Stage1", "StartArea(Clone)", "nickname (0.00, 2.50, 0.00) \"Ann\"", "nickname (0.00, 2.50, 0.00) \"Bob\"");
            // Splitting on the marker gives one more piece than there are matches, so 2 means
            // exactly two players were spawned.
            Assert.Equal(2, screen.Split("Player(Clone)").Length - 1);
        }
        a.Send("down Escape", "up Escape");
        a.Expect("EscMenu", "cursor visible=True lock=Confined");
        a.Send("click Exit");
        a.Expect("scene Lobby", "gui JoinedLobby");
    }

    [Fact]
    public void EscapeMenuExitLeavesTheRoomAndClearsTheReadyFlags()
    {
        var (a, b) = InRoom("Leave");
        // Once the player is ready, Escape opens EscMenu with the cursor lock None instead of
        // Confined, and a second Escape closes it.
        a.Send("down W", "wait 0.5", "up W", "click Ready", "down Escape", "up Escape");
        b.Expect("\"Ann\" " + Green);
        a.Expect("EscMenu", "cursor visible=True lock=None");
        a.Send("down Escape", "up Escape");
        Assert.DoesNotContain("EscMenu", a.Expect("cursor visible=False lock=Locked"));
        a.Send("down Escape", "up Escape", "click Exit");
        a.Expect("scene Lobby", "gui JoinedLobby");
        // After one player leaves, the other sees only itself, shown White, because the ready
        // flags were reset.
        var screen = b.Expect("\"Bob\" " + White);
        Assert.DoesNotContain("\"Ann\"", screen);
        Assert.Single(screen.Split("Player(Clone)").Skip(1));
    }

    [Fact]
    public void PlayerMovesTurnsShootsAndIsFollowed()
    {
        var (a, b) = InRoom("Moves");
        // Walking forward for 0.3 s reaches z 3.17. After the 90 degree turn, the camera sits 5
        // units to the side at the same z, and the other client sees the same position.
        a.Send("down W", "wait 0.3", "up W", "mouse 90");
        a.Expect("Player(Clone) (0.00, 1.00, 3.17)", "Main Camera (-5.00, 4.00, 3.17)");
        b.Expect("Player(Clone) (0.00, 1.00, 3.17)");
        a.Send("down A");
        // The animator flags isRun and isLeft appear on both clients, so the state is synced.
        a.Expect("{isRun isLeft}");
        b.Expect("{isRun isLeft}");
        a.Send("up A", "down Mouse0", "up Mouse0");
        a.Expect("Bullet(Clone)");
        Assert.Contains("sound fire", a.Output);
        b.Expect("Bullet(Clone)");
    }

    [Fact]
    public void DungeonJoinsPiecesAtFacingDoorwaysWithoutOverlap()
    {
        Program.Register();
        // A fixed seed makes the dungeon layout the same on every run.
        Random.InitState(3);
        SceneManager.LoadScene("Stage1");
        // No Area exists for 120 frames; the layout appears only within the next two frames.
        for (int i = 0; i < 120; i++)
        {
            PlayerLoop.Frame();
        }
        Assert.Empty(Object.FindObjectsOfType<Area>());
        PlayerLoop.Frame();
        PlayerLoop.Frame();
        var areas = Object.FindObjectsOfType<Area>();
        Assert.Contains(areas, area => area.gameObject.name == "EndArea(Clone)");
        var joined = areas.SelectMany(area => area.doorways).Where(doorway => !doorway.gameObject.activeSelf).ToList();
        // Each join deactivates one doorway on each of the two pieces, so a tree of n areas has
        // n-1 joins, which is half the inactive doorways.
        Assert.Equal(areas.Length - 1, joined.Count / 2);
        // Two doorways join when their positions coincide and their forward vectors point in
        // opposite directions, so the sum is about zero.
        bool Joins(Doorway d, Doorway o) => (o.transform.position - d.transform.position).sqrMagnitude < 1e-4f && (o.transform.forward + d.transform.forward).sqrMagnitude < 1e-4f;
        Assert.All(joined, d => Assert.Single(joined, o => Joins(d, o)));
        // Every branch ends by the boss depth, and a piece may join its parent through its first doorway too.
        Assert.All(areas, area => Assert.True(System.Math.Abs(area.transform.position.x) + System.Math.Abs(area.transform.position.z) < 50.1f));
        Assert.Contains(areas.Skip(1), area => area.doorways.Length > 1 && !area.doorways[0].gameObject.activeSelf && System.Array.IndexOf(areas, joined.Single(o => Joins(area.doorways[0], o)).transform.parent.GetComponent<Area>()) < System.Array.IndexOf(areas, area));
        var pieces = areas.Where(area => area.gameObject.name != "EndArea(Clone)").Select(area => area.transform.position).ToList();
        // Apart from EndArea, no two pieces lie within 9.9 units on both x and z, so each position
        // matches only itself.
        Assert.All(pieces, p => Assert.Single(pieces, o => System.Math.Abs(o.x - p.x) < 9.9f && System.Math.Abs(o.z - p.z) < 9.9f));
    }

    [Fact]
    public void UiHelpersSpawnAnEventSystemDeleteTheHintAndColourOnHover()
    {
        Program.Register();
        SceneManager.LoadScene("Lobby");
        // Two ticks let the Lobby create its EventSystem and remove the Hint object.
        Program.Tick();
        Program.Tick();
        Assert.Single(Object.FindObjectsOfType<EventSystem>());
        Assert.DoesNotContain(PlayerLoop.Objects, go => go.name == "Hint");
        new GameObject("Spawner").AddComponent<EventSystemSpawner>();
        // An extra spawner added later still leaves a single EventSystem.
        Program.Tick();
        Assert.Single(Object.FindObjectsOfType<EventSystem>());
        var label = Object.FindObjectsOfType<Text>().First(text => text.text == "Make Room");
        // Hovering an enabled button turns its label black, and a bare hover restores white. A
        // disabled button stays white.
        Program.Execute("hover Make Room");
        Assert.Equal(Color.black, label.color);
        Program.Execute("hover");
        Assert.Equal(Color.white, label.color);
        label.transform.parent.GetComponent<Button>().interactable = false;
        Program.Execute("hover Make Room");
        Assert.Equal(Color.white, label.color);
    }
}
