/*
 * Shows and hides the ready menu, freeing the cursor while it is open and locking it again when it
 * closes. GateEvent opens it on a player collision. OnClickReady forwards the click to the
 * WatingRoomManager on manager, then closes the menu.
 */
using Photon.Realtime;
using Photon.Pun;
using UnityEngine;

public class UiManager : MonoBehaviourPunCallbacks
{
    public GameObject ReadyMenu;

    public GameObject manager;

    public string nickname;
    void Start()
    {
        nickname = PhotonNetwork.LocalPlayer.NickName;
    }

    void Update()
    {
        
    }

    public void DisableReadyMenu() 
    {
        ReadyMenu.SetActive(false);
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void ActiveReadyMenu()
    {
        ReadyMenu.SetActive(true);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.Confined;
    }

    public void OnClickReady() 
    {
        manager.GetComponent<WatingRoomManager>().OnClickReady();
        DisableReadyMenu();
    }
}
