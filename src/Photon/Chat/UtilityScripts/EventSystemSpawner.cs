/*
 * Makes sure the scene has a UI event system at start, creating one with a standalone input module
 * only when no EventSystem object is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts
{
    public class EventSystemSpawner : MonoBehaviour
    {
        private void Start()
        {
            if (FindObjectOfType<EventSystem>() == null)
            {
                // Create a basic EventSystem and add it
                GameObject eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
            }
        }
    }
}
