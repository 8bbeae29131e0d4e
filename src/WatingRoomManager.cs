/*
 * Runs a waiting room that spawns the local player, locks the cursor and rebuilds a nickname list
 * from PhotonNetwork.PlayerList. Ready flags are stored by position in that list. A ready click
 * sends the local nickname to the other clients by RPC and also applies it locally, and every
 * client then marks and recolors the matching entry. Any player leaving clears all flags. Escape
 * toggles a menu that frees the cursor.
 */
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal enum ControlState
{
    MOVE,
    ESC,
    GATE

}
internal enum PlayerState
{
    Idle,
    Run,
    RightRun,
    LeftRun
}
public class WatingRoomManager : GameManager, IPunObservable
{
    /// <summary>
    /// Flag i belongs to PlayerArray[i], and there are four slots.
    /// </summary>
    public bool[] Ready = new bool[4];
    
    public Player[] PlayerArray;

    public GameObject EscMenu;
    public GameObject ReadyMenu;

    public GameObject PlayerListParent;
    public GameObject PlayerInfoItem;

    public string nickname;
    

    void Start()
    {
        CreatePlayer();
       
        // Lets queued Photon messages, including the ready RPCs, be dispatched in this scene.
        PhotonNetwork.IsMessageQueueRunning = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        UpdatePlayerList();
        // Kept for OnClickReady, which sends it as the key that ReadyMessage matches.
        nickname = PhotonNetwork.LocalPlayer.NickName;
    }

    private void Update()
    {

        

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleEscMenu();
        }
    }

    void ToggleEscMenu()
    {
        if (EscMenu.activeSelf == false)
        {
            EscMenu.SetActive(true);
            Cursor.visible = true;

            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            EscMenu.SetActive(false);
            Cursor.visible = false;

            Cursor.lockState = CursorLockMode.Locked;
        }


    }

    public void OnClickExitButton()
    {
        PhotonNetwork.LeaveRoom();
    }

    public override void OnLeftRoom()
    {
        SceneManager.LoadScene("Lobby");
    }

    //리스트 업데이트
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        UpdatePlayerList();
     
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // Every flag is cleared, so the remaining players must mark ready again after anyone
        // leaves.
        for(int i=0; i<Ready.Length; i++)
        {
            Ready[i] = false;
        }

        UpdatePlayerList();
    }


    //Player정보를 닉네임으로 변경
    void UpdatePlayerList()
    {
        // Fetched fresh on each call, and ReadyMessage looks up Ready indices in this order.
        PlayerArray = PhotonNetwork.PlayerList;

        // Destroy takes effect at the end of the frame, so childCount stays stable while this loop
        // removes the old items.
        for (int i=0;i<PlayerListParent.transform.childCount;i++)
        {
            Destroy(PlayerListParent.transform.GetChild(i).gameObject);
        }

        for (int i=0;i<PlayerArray.Length;i++)
        {


            GameObject Items = Instantiate(PlayerInfoItem);

            // Passing false makes the item keep its prefab-local layout instead of its world
            // position.
            Items.transform.SetParent(PlayerListParent.transform, false);

            PlayerText Item = Items.GetComponent<PlayerText>();

            Item.playerName = PlayerArray[i].NickName;
            Item.DisPlayerInfo();



            if (Ready[i]==true)
            {
                
                Debug.Log("color");
                Item.DisPlayerInfo_ChangeColor();
            }
                
        }
    }

    [PunRPC]
    void ReadyMessage(string nickname)
    {
        // Matching is by nickname and stops at the first hit, so with duplicate names only the
        // first entry is marked.
        for (int i = 0; i < PlayerArray.Length; i++)
        {
            if (PlayerArray[i].NickName== nickname)
            {
                Ready[i] = true;
                UpdatePlayerList();
                // Once every player in the room is ready, the master client loads the stage and
                // the others follow through AutomaticallySyncScene.
                if (PhotonNetwork.IsMasterClient && Ready.Take(PlayerArray.Length).All(ready => ready))
                {
                    PhotonNetwork.LoadLevel("Stage1");
                }
                return;
            }
        }
        
    }

    public void ActiveReadyMenu()
    {
        // Only the owner of this photonView opens the ready menu.
        if (photonView.IsMine)
        {
            ReadyMenu.SetActive(true);
            Cursor.visible = true;

            Cursor.lockState = CursorLockMode.None;
            return;
        }
    }

    void DisableReadyMenu()
    {
        ReadyMenu.SetActive(false);
        Cursor.visible = false;

        Cursor.lockState = CursorLockMode.Locked;
    }


    public void OnClickReady()
    {
        // RpcTarget.Others skips the sender, so the local call below applies the same ready state
        // here.
        photonView.RPC("ReadyMessage", RpcTarget.Others,nickname);

        ReadyMessage(nickname);

        
        DisableReadyMenu();
    }
  
    public void OnClickCancel()
    {

        // Cancel only closes the menu, and no ready state is sent.
        DisableReadyMenu();

        

    }

    /// <summary>
    /// Nothing is written or read, so no state is synced through this stream.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) { }

}
