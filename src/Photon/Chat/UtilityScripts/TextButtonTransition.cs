/*
 * Swaps a UI Text's color between a normal and a hover color as the pointer enters and leaves it,
 * optionally following a linked Selectable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Photon.Chat.UtilityScripts
{
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color NormalColor = Color.white;
        public Color HoverColor = Color.black;

        /// <summary>
        /// When set, hover colors change only while this Selectable is interactable; when null they
        /// always change.
        /// </summary>
        public Selectable Selectable;

        private Text _text;

        public void Awake()
        {
            this._text = GetComponent<Text>();
        }

        public void OnEnable()
        {
            // Resetting on enable and disable keeps a hover color from staying on text that was
            // hidden mid-hover.
            this._text.color = this.NormalColor;
        }

        public void OnDisable()
        {
            this._text.color = this.NormalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.HoverColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.Selectable == null || this.Selectable.IsInteractable())
            {
                this._text.color = this.NormalColor;
            }
        }
    }
}
