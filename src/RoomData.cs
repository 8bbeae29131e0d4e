/*
 * Holds one listed room's name and player counts and writes them to two UI Texts, with the counts
 * formatted like (2/4); PhotonInit fills the fields before calling DispRoomData.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomData : MonoBehaviour
{
    [HideInInspector]
    public string roomName = "";
    [HideInInspector]
    public int connectPlayer = 0;
    [HideInInspector]
    public int maxPlayer;

    public Text textRoomName;

    public Text textConnectInfo;

    public void DispRoomData()
    {
        textRoomName.text = roomName;
        textConnectInfo.text = "(" + connectPlayer.ToString() + "/" + maxPlayer.ToString() + ")";
    }
}
