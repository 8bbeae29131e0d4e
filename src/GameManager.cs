using Photon.Pun;
using UnityEngine;

/// <summary>
/// Base of the scene managers: makes the local player over the network.
/// </summary>
public class GameManager : MonoBehaviourPunCallbacks
{
    protected void CreatePlayer()
    {
        PhotonNetwork.Instantiate("Player", new Vector3(0, 1, 0), Quaternion.identity, 0);
    }
}
