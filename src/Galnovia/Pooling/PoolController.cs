using System.Collections.Generic;
using UnityEngine;

namespace Galnovia.Pooling {

    /// <summary>
    /// Pool of copies of one prefab kept under this object; a copy is free while it is inactive,
    /// and the caller activates what it gets.
    /// </summary>
    public class PoolController : MonoBehaviour {

        [SerializeField] private MonoBehaviour _Prefab;

        private List<MonoBehaviour> _pooledObjects = new List<MonoBehaviour>();

        public MonoBehaviour GetObject(bool canGrow) {
            for (int i = 0; i < _pooledObjects.Count; i++) {
                if (!_pooledObjects[i].gameObject.activeSelf) {
                    return _pooledObjects[i];
                }
            }

            if (!canGrow) {
                return null;
            }

            MonoBehaviour newObject = Instantiate(_Prefab, transform);
            newObject.gameObject.SetActive(false);
            _pooledObjects.Add(newObject);
            return newObject;
        }
    }
}
