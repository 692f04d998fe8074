/*
 * Stand-in for Unity's UI components: the fields the plug-in sets, and a Button whose onClick
 * runs its listeners. Nothing is drawn.
 */
using System;

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public float dynamicPixelsPerUnit;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public class Text : MonoBehaviour
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public Color color;
        public string text;
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            event Action listeners;

            public void AddListener(Action call) => listeners += call;

            public void Invoke() => listeners?.Invoke();
        }
    }
}
