// Stand-in for the Unity engine's UI (UnityEngine.UI, TMPro): only the members the scripts call.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public Image image = new Image();
        public bool interactable = true;
    }

    public class Slider : Component
    {
        public float value;
        public float maxValue;
    }

    public class Text : Component
    {
        public string text = "";
    }
}

namespace TMPro
{
    public class TMP_InputField : Component
    {
        public string text = "";
    }

    public class TextMeshProUGUI : Component
    {
        public string text = "";
    }
}
