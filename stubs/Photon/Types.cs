// Stand-in for the PUN 2 client's views, callbacks, streams and room types.
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : Component
    {
        public int ViewID;

        public Player Owner { get; internal set; }
        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner == PhotonNetwork.LocalPlayer;

        /// <summary>
        /// The target is ignored: the call always goes to every other player in the room and never
        /// runs locally.
        /// </summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.Rpc(this, methodName, parameters);
        }
    }

    /// <summary>
    /// This stub has only Others; PUN also has All, MasterClient and buffered targets.
    /// </summary>
    public enum RpcTarget
    {
        Others
    }

    public class PunRPC : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        internal readonly List<object> values;
        int next;

        internal PhotonStream(bool writing, List<object> values)
        {
            IsWriting = writing;
            this.values = values;
        }

        public bool IsWriting { get; }

        public void SendNext(object obj) => values.Add(obj);
        public object ReceiveNext() => values[next++];
    }

    public struct PhotonMessageInfo
    {
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; } = "";
        public int ActorNumber { get; internal set; }
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
    }

    public class RoomOptions
    {
        public bool IsOpen = true;
        public bool IsVisible = true;
        public int MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public enum ClientState
    {
        PeerCreated, ConnectedToMasterServer, JoinedLobby, Joined, Disconnected
    }
}
