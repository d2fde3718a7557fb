// Stand-in for UnityEngine's serialization and inspector attributes; the engine stand-in's cloning
// reads SerializeField, the others only mark fields and classes as in the editor.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute {
        public readonly string header;

        public HeaderAttribute(string header) {
            this.header = header;
        }
    }

    /// <summary>
    /// Only the height constructor exists here. Unity's SpaceAttribute also has a parameterless one
    /// and derives from PropertyAttribute, not Attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute {
        public readonly float height;

        public SpaceAttribute(float height) {
            this.height = height;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ContextMenuItemAttribute : Attribute {
        public readonly string name;
        public readonly string function;

        public ContextMenuItemAttribute(string name, string function) {
            this.name = name;
            this.function = function;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
