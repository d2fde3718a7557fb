/*
 * Pooled hit effect that starts hidden; each use turns it off, moves it to the hit point and back
 * on, so it restarts.
 */
using UnityEngine;

namespace Fight
{
    public class HitParticle : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem _UppermostParticleSystem;

        public void SetupHitParticle()
        {
            gameObject.SetActive(false);
        }

        public void UseHitParticle(Vector3 position)
        {
            gameObject.SetActive(false);
            gameObject.transform.position = position;
            gameObject.SetActive(true);
        }
    }
}
