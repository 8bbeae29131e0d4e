/*
 * Shows a player's name on a UI Text: DisPlayerInfo copies playerName in, and
 * DisPlayerInfo_ChangeColor turns the text green.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerText : MonoBehaviour
{
    public Text playerNameText;
    [HideInInspector]
    public string playerName = "";

    public void DisPlayerInfo()
    {
        playerNameText.text = playerName;
    }

    public void DisPlayerInfo_ChangeColor()
    {
        playerNameText.color = Color.green;
    }

}
