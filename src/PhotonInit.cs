/*
 * Drives the lobby screen over Photon PUN: it connects in Awake, joins the lobby once the master
 * server answers, and rebuilds the room buttons whenever a room list arrives. The player can pick
 * a listed room, join a random one, or create one named by roomId; a failed random join falls back
 * to creating a room with that name. Every join path first copies the typed user name into
 * PhotonNetwork.NickName and PlayerPrefs, and a successful join loads the WaitingRoom scene.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PhotonInit : MonoBehaviourPunCallbacks
{
	public string version = "v1.0";
    public InputField userId;
    public InputField roomId;

    public GameObject scrollContents;

    public GameObject roomItem;

    void Awake() 
	{
		PhotonNetwork.ConnectUsingSettings();
        // With this set, scene loads that the master client starts through PhotonNetwork.LoadLevel
        // are followed by the other clients in the room.
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    void Start()
    {
        // The int overload of Random.Range excludes its upper bound, so defaults run from USER_0
        // to USER_998 and can repeat between players.
        userId.text = "USER_" + Random.Range(0, 999);
        roomId.text = "ROOM_" + Random.Range(0, 999);
    }

    void Update() 
	{
        
    }

    public override void OnConnectedToMaster()
	{
        Debug.Log("Connect To Master !");
        //로비에 접속 
        PhotonNetwork.JoinLobby();
    }
    public override void OnJoinedLobby() 
	{
        Debug.Log("Joined Lobby !");
    }

    //만일 룸 접속 실패 할 경우 메세지를 출력   
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        // Creates the room named in roomId instead, open and visible with up to 4 players, using
        // the same settings as OnClickMakeRoom.
        Debug.Log("Failed Join room");
        string roomName = roomId.text;
        PhotonNetwork.NickName = userId.text;
        PlayerPrefs.SetString("USER_ID", userId.text);
        RoomOptions ro = new RoomOptions();
        ro.IsOpen = true;
        ro.IsVisible = true;
        ro.MaxPlayers = 4;
        PhotonNetwork.CreateRoom(roomName, ro, TypedLobby.Default);
    }

    //룸 접속 완료했을 경우 
    public override void OnJoinedRoom()
    {
        Debug.Log("Joined Room");
        // Stops dispatching incoming network messages during the scene change. The next scene must
        // set this back to true, as Stage1_Manager.Start does, or no RPCs or sync updates are
        // processed.
        PhotonNetwork.IsMessageQueueRunning = false;
        SceneManager.LoadScene("WaitingRoom");
    }

    //RoomList에 있는 방을 돌면서 UI에 반영
    public override void OnRoomListUpdate(List<RoomInfo> roomList) 
    {
        Debug.Log("갱신");
        //#1. 기존에 생성되어 있는 RoomItem을 삭제
        GameObject[] tempRooms = GameObject.FindGameObjectsWithTag("ROOM_ITEM");

        // Only objects carrying the ROOM_ITEM tag are cleared, so the roomItem prefab needs that
        // tag for old buttons to disappear.
        foreach (GameObject room in tempRooms)
        {
            Destroy(room);
        }

        //#2. 전달된 RoomList 정보로 RoomItem을 생성하여 이벤트 연결및 중복 삭제
        for (int idx = 0; idx < roomList.Count; idx++)
        {
            //RoomItem 프리팹을 동적으로 생성 
            GameObject room = Instantiate(roomItem);
            //생성한 RoomItem의 Transform 컴포넌트를 추출하여 부모 Transform을 지정
            room.transform.SetParent(scrollContents.transform, false);

            //Text 정보 추가 
            var roomData = room.GetComponent<RoomData>();
            roomData.roomName = roomList[idx].Name;
            roomData.connectPlayer = roomList[idx].PlayerCount;
            roomData.maxPlayer = roomList[idx].MaxPlayers;
            // The click listener below captures roomData declared inside the loop, so each button
            // joins its own room by the name read at click time.
            roomData.DispRoomData();

            //이벤트 버튼 이벤트에 함수를 연결
            roomData.GetComponent<Button>().onClick.AddListener(
                () => OnClickRoomItem(roomData.roomName)
                );
        }
    }

    void OnClickRoomItem(string roomName)
    {
        PhotonNetwork.NickName = userId.text;
        PlayerPrefs.SetString("USER_ID", userId.text);

        PhotonNetwork.JoinRoom(roomName);
    }
    /// <summary>
    /// Returns the stored id, or a fresh random one when none is stored or it is empty; the
    /// fallback is not saved.
    /// </summary>
    string GetUserId() 
    {
        string userId = PlayerPrefs.GetString("USER_ID");

        if (string.IsNullOrEmpty(userId))
        {
            userId = "USER_" + Random.Range(0, 999);
        }

        return userId;
    }

    /// <summary>
    /// If no room can be joined, Photon calls OnJoinRandomFailed, which creates a room instead.
    /// </summary>
    public void OnClickJoinRandomRoom() 
    {
		PhotonNetwork.NickName = userId.text;
        PlayerPrefs.SetString("USER_ID", userId.text);
		PhotonNetwork.JoinRandomRoom();
	}

    public void OnClickMakeRoom()
    {
        string roomName = roomId.text;
		PhotonNetwork.NickName = userId.text;
        PlayerPrefs.SetString("USER_ID", userId.text);
        RoomOptions ro = new RoomOptions();
        ro.IsOpen = true;
        ro.IsVisible = true;
		ro.MaxPlayers = 4;
		PhotonNetwork.CreateRoom(roomName, ro, TypedLobby.Default);
	}

    /// <summary>
    /// Draws the client's current connection state as a label on every GUI pass.
    /// </summary>
    void OnGUI()
    {
        GUILayout.Label(PhotonNetwork.NetworkClientState.ToString());
    }
}
