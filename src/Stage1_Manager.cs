/*
 * Handles the stage scene's local setup: it creates the player, sets Photon's message queue
 * running again and locks the cursor. Escape toggles the menu between open, with a visible
 * confined cursor, and closed, with a hidden locked one. Exiting leaves the room, and the
 * left-room callback then loads the Lobby scene.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stage1_Manager : GameManager
{
    public GameObject EscMenu;
    void Start()
    {
        CreatePlayer();
        // Incoming Photon messages are dispatched again only from here, after the local player has
        // been created.
        PhotonNetwork.IsMessageQueueRunning = true;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleEscMenu();
        }
    }

    void ToggleEscMenu() 
    {
        if (!EscMenu.activeSelf)
        {
            EscMenu.SetActive(true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.Confined;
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

    /// <summary>
    /// Answers the LeaveRoom call from OnClickExitButton, so Lobby loads only once the room has
    /// actually been left.
    /// </summary>
    public override void OnLeftRoom()
    {
        SceneManager.LoadScene("Lobby");
    }
}
