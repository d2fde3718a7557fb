/*
 * Animates a reusable experience effect from a start to a target position, then refreshes the
 * experience display. SetupExpUpComm sets the render layer, places and activates the object,
 * restarts its particles and starts a flight coroutine. That coroutine waits, then moves X and Y
 * along separate curves. When the flight ends, or ForceFinished cuts it short, the particles stop,
 * the UI reads the current experience fill, and the object deactivates two seconds later. Stopping
 * any pending coroutines on each setup lets one object be reused for back-to-back flights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExpUpComm : MonoBehaviour
{
    [SerializeField] private AnimationCurve _FlyXCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private AnimationCurve _FlyYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private GameObject[] _LayerGameObjects;
    [SerializeField] private ParticleSystem[] _ParticleSystems;

    private IEnumerator _flyCoroutine;
    private IEnumerator _disableAfterTimeCoroutine;


    public void SetupExpUpComm(bool fromMergingNewItem, Vector3 startPos, Vector3 targetPos,
        float delay, float flyingTime)
    {
        if (fromMergingNewItem)
        {
            // Uses layer 9 when the effect comes from a merge, otherwise Unity's Default layer 0,
            // on every listed object.
            SetLayer(9);
        }
        else
        {
            SetLayer(0);
        }

        transform.position = startPos;
        // Activation must come before StartCoroutine, which fails on an inactive GameObject;
        // stopping the disable coroutine below keeps an earlier pending deactivation from hiding
        // this new flight.
        gameObject.SetActive(true);

        StartParticleSystems();

        if (_flyCoroutine != null)
        {
            StopCoroutine(_flyCoroutine);

        }

        if (_disableAfterTimeCoroutine != null)
        {
            StopCoroutine(_disableAfterTimeCoroutine);
        }

        _flyCoroutine = FlyCoroutine(startPos, targetPos, delay, flyingTime);
        StartCoroutine(_flyCoroutine);
    }

    private void SetLayer(int layer)
    {
        for (int i = 0; i < _LayerGameObjects.Length; i++)
        {
            _LayerGameObjects[i].layer = layer;
        }
    }

    private void StartParticleSystems()
    {
        for (int i = 0; i < _ParticleSystems.Length; i++)
        {
            _ParticleSystems[i].Clear();
            _ParticleSystems[i].Play();
        }
    }

    private void StopParticleSystems()
    {
        for (int i = 0; i < _ParticleSystems.Length; i++)
        {
            _ParticleSystems[i].Stop();
        }
    }

    private IEnumerator FlyCoroutine(Vector3 startPos, Vector3 targetPos, float delay, float flyingTime)
    {
        float t = 0;
        float eval = 0;

        yield return new WaitForSeconds(delay);
        t = 0;
        eval = 0;

        do
        {
            t += Time.deltaTime;
            // Progress is elapsed time over flyingTime, and the do-while always runs at least one
            // frame. For example, flyingTime 1 with 0.3 s frames gives 0.3, 0.6, 0.9 and 1.2, so
            // the last frame evaluates the curves beyond 1. Z is left unchanged.
            eval = t / flyingTime;

            Vector3 currentPos = transform.position;
            currentPos.x = Mathf.LerpUnclamped(startPos.x, targetPos.x, _FlyXCurve.Evaluate(eval));
            currentPos.y = Mathf.LerpUnclamped(startPos.y, targetPos.y, _FlyYCurve.Evaluate(eval));
            transform.position = currentPos;

            yield return null;
        } while (eval < 1);

        Finished(false);

        yield return null;
    }

    public void ForceFinished()
    {
        // If the flight had already ended, Finished runs a second time and restarts the two-second
        // disable timer.
        if (_flyCoroutine != null)
        {
            StopCoroutine(_flyCoroutine);
        }

        Finished(true);
    }

    private void Finished(bool forced)
    {
        StopParticleSystems();
        GameLogic.CurrentInGameUI.UpdateExperience(GameLogic.ExperienceFillAmount);
        DisableAfterTime(2);
    }

    private void DisableAfterTime(float delay)
    {
        if (_disableAfterTimeCoroutine != null)
        {
            StopCoroutine(_disableAfterTimeCoroutine);

        }

        _disableAfterTimeCoroutine = DisableCoroutine(delay);
        StartCoroutine(_disableAfterTimeCoroutine);
    }

    private IEnumerator DisableCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
