/*
 * Hitbox component that relays hover name, hover text and interact calls to the ObviniaClassAltar
 * on itself or a parent, returning empty text or false when no altar is found.
 */
using UnityEngine;

namespace ElteVik.Altar
{
    /// <summary>
    /// Interaction hitbox that forwards hover and interact calls to the altar on a parent object.
    /// </summary>
    public sealed class AltarInteractionSurface : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Looked up again on every access, so a reparented hitbox follows its new altar.
        /// </summary>
        private ObviniaClassAltar Owner => GetComponentInParent<ObviniaClassAltar>();

        public string GetHoverName()
        {
            return Owner != null ? Owner.GetHoverName() : string.Empty;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            return Owner != null ? Owner.GetHoverText() : string.Empty;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            return Owner != null && Owner.Interact(user, hold, alt);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
