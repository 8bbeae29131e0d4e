/*
 * Opens the ready menu through the UiManager on manager whenever an object tagged player collides
 * with this gate.
 */
using UnityEngine;

public class GateEvent : MonoBehaviour
{
    public GameObject manager;
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("player"))
        {
            manager.GetComponent<UiManager>().ActiveReadyMenu();
        }
    }
}
