// Stand-in for UnityEngine.Camera (orthographic, unrotated, looking along +z), Ray and RectTransformUtility: screen and
// world points from the camera's position, orthographicSize and the Screen size.
namespace UnityEngine {
    public struct Ray {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public class Camera : Behaviour {
        [SerializeField] float _orthographicSize = 5f;

        public float orthographicSize {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        float UnitsPerPixel => _orthographicSize / (Screen.height / 2f);

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel, c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 c = transform.position;
            return new Vector3(Screen.width / 2f + (position.x - c.x) / UnitsPerPixel, Screen.height / 2f + (position.y - c.y) / UnitsPerPixel, position.z - c.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        /// <summary>
        /// The ray starts at the camera's own depth. Unity starts an orthographic camera's ray on
        /// the near clip plane, which this stub does not model.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) {
            Vector3 p = ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f));
            return new Ray(p, new Vector3(0f, 0f, 1f));
        }
    }

    public static class RectTransformUtility {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            if (cam == null) {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
