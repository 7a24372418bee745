using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush
{
    /// <summary>
    /// Switches every Rewired player's keyboard maps off while a legacy or TMP input field has
    /// focus, so typed letters don't also trigger game actions.
    /// </summary>
    public class RewiredKeyboardFilter : MonoBehaviour
    {
        private EventSystem system;
        public bool verbose;

        /// <summary>
        /// Starts true so nothing is toggled until focus first lands in a text field.
        /// </summary>
        private bool keyboardEnabledLastFrame = true;

        void OnEnable()
        {
            system = EventSystem.current;
        }

        void OnDisable()
        {
            // Gives the keyboard back if the filter stops while a field has it; Update takes it
            // again once the filter is back on and the field still has focus.
            if (!keyboardEnabledLastFrame)
            {
                foreach (var player in ReInput.players.AllPlayers)
                {
                    player.controllers.maps.SetAllMapsEnabled(true, ControllerType.Keyboard);
                }
                keyboardEnabledLastFrame = true;
            }
        }

        void Update()
        {
            // Figure out if the input field has focus
            bool enable = true;
            if (system == null)
            {
                // In some circumstances, Rewired nulls out the current selected gameObject when selecting another object.
                // To fix this, just try to get the current system again if it's null.
                system = EventSystem.current;
                if (system == null)
                {
                    return;
                }
            }
            // Selected but unfocused fields leave the keyboard enabled; only an actively edited
            // field turns it off.
            var go = system.currentSelectedGameObject;
            if (go != null) // get the selected gameObject from the EventSystem
            {

                var input = go.GetComponent<InputField>(); // get an InputField component from it
                if (input != null)
                {
                    if (input.isFocused)
                    {
                        enable = false; // found an InputField with focus!
                    }
                    else if (verbose) { Debug.Log("Input selected but not focused"); }
                }
                else
                {
                    // The legacy field is checked first, and the TMP field only when no legacy
                    // field is present on the object.
                    var tInput = go.GetComponent<TMP_InputField>(); // get a TMP_InputField component from it
                    if (tInput != null)
                    {
                        if (tInput.isFocused)
                        {
                            enable = false; // found an InputField with focus!
                        }
                        else if (verbose) { Debug.Log("TMP Input selected but not focused"); }
                    }
                }
            }

            // Maps are only touched when the state changes, not every frame, so map states set
            // elsewhere aren't overwritten each frame.
            if (enable != keyboardEnabledLastFrame)
            {
                // Toggle keyboard input
                foreach (var player in ReInput.players.AllPlayers)
                {
                    player.controllers.maps.SetAllMapsEnabled(enable, ControllerType.Keyboard);
                }
                // Records the new state only after all players are updated, so the next change
                // toggles every player again.
                keyboardEnabledLastFrame = enable;

                if (verbose)
                {
                    if (enable)
                    {
                        Debug.Log("Keyboard enabled");
                    }
                    else
                    {
                        Debug.Log("Keyboard disabled");
                    }
                }
            }
        }
    }
}
