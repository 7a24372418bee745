using UnityEngine;
using Rewired;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Calvabex.GemRush
{
    /// <summary>
    /// Raises onAnyKey on any frame in which the game view's input reports a button pressed since
    /// the previous frame.
    /// </summary>
    public class RewiredAnyKey : MonoBehaviour
    {
        public UnityEvent onAnyKey;

        private GameView gv
        {
            get { return GameView.one;}
        }

        void Update()
        {
            // has the user pressed any key or button since the last frame?
            if (gv != null && onAnyKey != null 
            && gv.ViewpointInput.GetAnyButtonDown())
            {
                onAnyKey.Invoke();
            }
        }
    }
}
