using System.Collections;
using UnityEngine;

namespace Galnovia.Interfaces {

    /// <summary>
    /// Something that runs coroutines for plain classes; a MonoBehaviour fulfils it as it is.
    /// </summary>
    public interface ICoroutable {

        Coroutine StartCoroutine(IEnumerator routine);

        void StopCoroutine(Coroutine routine);

        void StopAllCoroutines();
    }
}
