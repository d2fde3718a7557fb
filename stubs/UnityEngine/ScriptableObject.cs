// Stand-in for UnityEngine.ScriptableObject: a data asset; CreateInstance runs Awake and OnEnable (at the end of a scene or
// prefab build when created during one).
using System;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            Engine.CreatedAsset(asset);
            return asset;
        }
    }
}
