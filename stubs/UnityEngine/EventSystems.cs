// Stand-in for UnityEngine.EventSystems: there is no rendered UI, so a UI raycast finds nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public struct RaycastResult {
        public GameObject gameObject;
    }

    public class PointerEventData {
        public Vector2 position { get; set; }

        public PointerEventData(EventSystem eventSystem) {
        }
    }

    public class EventSystem {
        public static EventSystem current { get; } = new EventSystem();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
        }
    }
}
