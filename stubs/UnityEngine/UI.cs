// Stand-in for Unity's UI, its event system and TextMesh Pro.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class InputField : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
    }

    public class Selectable : Component
    {
        public bool interactable = true;

        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);

            public void Invoke()
            {
                foreach (var listener in listeners.ToList())
                {
                    listener();
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
    }

    /// <summary>Hands the player stand-in's pointer to the UI under it and to its parents.</summary>
    public class StandaloneInputModule : MonoBehaviour
    {
        GameObject hovered;

        static IEnumerable<Component> Chain(GameObject go)
        {
            for (var t = go?.transform; t != null; t = t.parent)
            {
                foreach (var component in t.gameObject.GetComponents<Component>())
                {
                    yield return component;
                }
            }
        }

        void Update()
        {
            var data = new PointerEventData();
            if (PlayerLoop.Pointer != hovered)
            {
                foreach (var handler in Chain(hovered).OfType<IPointerExitHandler>())
                {
                    handler.OnPointerExit(data);
                }
                hovered = PlayerLoop.Pointer;
                foreach (var handler in Chain(hovered).OfType<IPointerEnterHandler>())
                {
                    handler.OnPointerEnter(data);
                }
            }
            var button = Chain(hovered).OfType<UI.Button>().FirstOrDefault();
            if (PlayerLoop.Click && button != null && button.IsInteractable())
            {
                PlayerLoop.Click = false;
                button.onClick.Invoke();
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }
}
