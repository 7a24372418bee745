/*
 * A popup for choosing a gem colour for one lobby slot. OpenForSlot records the slot and shows the
 * panel; each button then fills or clears that slot on the Lobby and hides the panel. SetColor and
 * Remove act on whatever activeSlot holds, so OpenForSlot must run first. Each colour button is
 * matched to a Gem by its array index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush
{
    public class ColorSelect : HideGroup
    {
        public int activeSlot = 0;
        public Button[] colorButtons;
        public Button randomButton;
        public Button removeButton;
        public Lobby lobby;

        protected override void Start()
        {
            base.Start();

            for (int i = 0; i < colorButtons.Length; ++i)
            {
                // The cast goes into a local declared inside the loop so each lambda captures its
                // own Gem. Capturing i would give every button the loop's final value. Button i
                // sets Gem value i, so the array order must follow the enum order.
                Gem colorGem = (Gem)i;
                colorButtons[i].onClick.AddListener(() => SetColor(colorGem));
            }
            // The random button is optional, unlike removeButton, which OpenForSlot uses without a
            // null check.
            if (randomButton != null)
            {
                randomButton.onClick.AddListener(() => SetColor(Gem.Warpstone));
            }
        }

        public void OpenForSlot(int slot, bool allowRemove)
        {
            activeSlot = slot;
            removeButton.gameObject.SetActive(allowRemove);
            Show();
        }

        public void Cancel()
        {
            Hide();
        }

        public void Remove()
        {
            lobby.ClearSlot(activeSlot);
            Hide();
        }

        public void SetColor(Gem colorGem)
        {
            lobby.FillSlot(activeSlot, colorGem);
            Hide();
        }
    }
}
