// Stand-in for Unity's UI components (Canvas, CanvasGroup, UnityEngine.UI) and TextMesh Pro's text:
// plain holders of what they would draw; Button keeps its onClick event.
using System;
using UnityEngine.Events;

namespace UnityEngine {
    /// <summary>
    /// Derives from MonoBehaviour in this stub, unlike Unity, where Canvas and CanvasGroup derive
    /// directly from Behaviour.
    /// </summary>
    public class Canvas : MonoBehaviour {
        public Camera worldCamera;
    }

    public class CanvasGroup : MonoBehaviour {
    }
}

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Color color = Color.white;
    }

    public class Text : Graphic {
        public string text = "";
    }

    public class Image : Graphic {
        public Sprite sprite;
        [SerializeField] private float _fillAmount = 1f;

        public float fillAmount {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class Button : MonoBehaviour {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }

    public class CanvasScaler : MonoBehaviour {
    }

    public class ScrollRect : MonoBehaviour {
        public float verticalNormalizedPosition;
    }
}

namespace TMPro {
    public class TextMeshProUGUI : UnityEngine.UI.Graphic {
        public string text = "";
    }
}
