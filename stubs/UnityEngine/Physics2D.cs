// Stand-in for UnityEngine's 2D physics queries: axis-aligned BoxCollider2D boxes of active, enabled scene objects in the
// layer mask; a zero direction is a point test.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider2D : Behaviour {
    }

    public class BoxCollider2D : Collider2D {
        [SerializeField] Vector2 _size = new Vector2(1f, 1f);
        [SerializeField] Vector2 _offset;

        public Vector2 size {
            get { return _size; }
            set { _size = value; }
        }

        public Vector2 offset {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Boxes stay axis-aligned: rotation is ignored and the offset is not rotated. In Unity, a
        /// BoxCollider2D turns with the Transform's rotation about z.
        /// </summary>
        internal void Bounds(out Vector2 min, out Vector2 max) {
            Vector3 scale = transform.lossyScale, center = transform.position;
            float cx = center.x + _offset.x * scale.x, cy = center.y + _offset.y * scale.y;
            float hx = Math.Abs(_size.x * scale.x) / 2f, hy = Math.Abs(_size.y * scale.y) / 2f;
            min = new Vector2(cx - hx, cy - hy);
            max = new Vector2(cx + hx, cy + hy);
        }
    }

    public struct LayerMask {
        [SerializeField] int _mask;

        public int value {
            get { return _mask; }
            set { _mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };
    }

    public struct RaycastHit2D {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            var hits = Cast(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) {
            var hits = Cast(origin, direction, distance, layerMask);
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) {
            int count = 0;
            foreach (var box in Boxes(layerMask)) {
                if (count == results.Length) {
                    break;
                }
                box.Bounds(out var min, out var max);
                float dx = point.x - Mathf.Clamp(point.x, min.x, max.x), dy = point.y - Mathf.Clamp(point.y, min.y, max.y);
                if (dx * dx + dy * dy <= radius * radius) {
                    results[count++] = box;
                }
            }
            return count;
        }

        static List<BoxCollider2D> Boxes(int layerMask) {
            var boxes = new List<BoxCollider2D>();
            foreach (var box in Engine.FindAll<BoxCollider2D>()) {
                if (box._enabled && box._gameObject.activeInHierarchy && (layerMask & (1 << box._gameObject._layer)) != 0) {
                    boxes.Add(box);
                }
            }
            return boxes;
        }

        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
            var hits = new List<RaycastHit2D>();
            float length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            foreach (var box in Boxes(layerMask)) {
                box.Bounds(out var min, out var max);
                float enter = 0f;
                if (length < 1e-6f) {
                    if (origin.x < min.x || origin.x > max.x || origin.y < min.y || origin.y > max.y) {
                        continue;
                    }
                }
                else if (!Slab(origin.x, direction.x / length, min.x, max.x, ref enter, out var exitX)
                    || !Slab(origin.y, direction.y / length, min.y, max.y, ref enter, out var exitY)
                    || enter > Math.Min(exitX, exitY) || enter > distance) {
                    continue;
                }
                var point = length < 1e-6f ? origin : new Vector2(origin.x + direction.x / length * enter, origin.y + direction.y / length * enter);
                hits.Add(new RaycastHit2D { collider = box, point = point, distance = enter });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static bool Slab(float origin, float dir, float min, float max, ref float enter, out float exit) {
            exit = float.PositiveInfinity;
            if (Math.Abs(dir) < 1e-9f) {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Max(t1, t2);
            return exit >= 0f;
        }
    }
}
