/*
 * Data for one message: heading and body texts, button labels and actions, the default button,
 * abort and close callbacks, and an icon given by URL, SDF flag and tint.
 */
using UnityEngine;

namespace DraranorMessages
{
    // A message shown by NotificationPopup.
    public class Popup
    {
        public class Icon
        {
            public string url;
            public bool sdf;
            public Color color = Color.white;
        }

        public string head, body;
        public string[] buttonLabels;
        public int defaultBtn;
        public Icon icon = new Icon();
        public System.Action[] buttonActions;
        public System.Action onAbort, onClose;

        public string GetHead() { return head; }
        public string GetBody() { return body; }
        public string GetButtonLabel( int i ) { return buttonLabels[i]; }
    }
}
