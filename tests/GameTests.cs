using System.Linq;
using Photon.Chat.UtilityScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    const string White = "RGBA(1.000, 1.000, 1.000, 1.000)", Green = "RGBA(0.000, 1.000, 0.000, 1.000)";

    static void Enter(Client client, string user, string room, string button)
    {
        client.Send("type UserId " + user, "type RoomId " + room, "click " + button);
        client.Expect("scene WaitingRoom", "\"" + user + "\"");
    }

    [Fact]
    public void LobbyConnectsAndJoinsTheLobby()
    {
        using var a = new Client();
        a.Expect("scene Lobby", "gui JoinedLobby");
        Assert.Contains("Joined Lobby !", a.Output);
    }

    [Fact]
    public void MakeRoomLoadsTheWaitingRoomWithTheOwnPlayer()
    {
        using var a = new Client();
        Enter(a, "Ann", "Made", "Make Room");
        a.Expect("PlayerInfoItem(Clone) (0.00, 0.00, 0.00) \"Ann\" " + White, "Player(Clone) (0.00, 1.00, 0.00)", "nickname (0.00, 2.50, 0.00) \"Ann\"", "cursor visible=False lock=Locked");
    }

    [Fact]
    public void JoinRandomRoomCreatesTheRoomWhenNoneIsFreeAndJoinsAFreeOne()
    {
        using var a = new Client();
        using var b = new Client();
        Enter(a, "Ann", "Fallback", "Join Random Room");
        b.Expect("\"Fallback\"");
        Enter(b, "Bob", "Other", "Join Random Room");
        b.Expect("\"Ann\"");
    }

    [Fact]
    public void RoomListShowsRoomsAndJoinsTheClickedOne()
    {
        using var a = new Client();
        using var b = new Client();
        Enter(a, "Ann", "Listed", "Make Room");
        b.Expect("RoomName (0.00, 0.00, 0.00) \"Listed\"", "ConnectInfo (0.00, 0.00, 0.00) \"(1/4)\"");
        b.Send("type UserId Bob", "click Listed");
        b.Expect("scene WaitingRoom", "\"Ann\"", "\"Bob\"");
        a.Expect("\"Bob\"");
    }
}
