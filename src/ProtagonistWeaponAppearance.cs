/*
 * Hand-held weapon model whose particle system can be stopped before removal.
 */
using UnityEngine;

public class ProtagonistWeaponAppearance : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _ParentParticleSystem;

    // stops particle system
    public void TurnOff()
    {
        _ParentParticleSystem.Stop();
    }
}
