/*
 * Shows a floating "+ amount" damage label that starts at an item's world position, converted to a
 * screen point through the merge camera. It rises by goUpTarget, waits for a delay, then flies to
 * targetPos, and finally refreshes the damage display and hides itself. ForceFinished skips the
 * rest of the animation but still runs that last step.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MergeDamageUpComm : MonoBehaviour
{
    [SerializeField] private RectTransform _RectTransform;
    [SerializeField] private Text _DamageAmount;
    [SerializeField] private AnimationCurve _GoUpYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private AnimationCurve _FlyXCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField] private AnimationCurve _FlyYCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    private IEnumerator _flyCoroutine;

    public void SetupDamageUpComm(double damageAmount, Vector3 startPos, float goUpTarget, Vector3 targetPos, float goUpTime, float delay, float flyingTime)
    {
        startPos = GameLogic.CurrentMergeManager.MainMergeCameraController.MainCamera.WorldToScreenPoint(startPos);
        _RectTransform.position = startPos;
        _DamageAmount.text = "+ " + damageAmount;
        gameObject.SetActive(true);
        // A new setup stops any flight still running, so only one coroutine moves the label.
        if(_flyCoroutine != null)
        {
            StopCoroutine(_flyCoroutine);
        }
        _flyCoroutine = FlyCoroutine(startPos, goUpTarget, targetPos, goUpTime, delay, flyingTime);
        StartCoroutine(_flyCoroutine);
    }

    IEnumerator FlyCoroutine(Vector3 startPos, float goUpTarget, Vector3 targetPos, float goUpTime, float delay, float flyingTime)
    {
        float t = 0f;
        float eval = 0f;
        Vector3 currentPos;

        do
        {
            t += Time.deltaTime;
            eval = t / goUpTime;
            currentPos = transform.position;
            // Only y moves while rising; the curve is applied from startPos to startPos.y plus
            // goUpTarget.
            currentPos.y = Mathf.LerpUnclamped(startPos.y, startPos.y + goUpTarget, _GoUpYCurve.Evaluate(eval));
            transform.position = currentPos;
            yield return null;
        }
        while (eval < 1f);
        yield return new WaitForSeconds(delay);

        // Waits one more frame after the delay before the flight starts.
        yield return null;

        //fly off to the target
        Vector3 goUpEndPos = currentPos;

        t = 0f;
        eval = 0f;
        do
        {
            t += Time.deltaTime;
            // The eval logic is the same as in the rise. The loop ends on the first frame where
            // eval is at least 1, with x and y using separate curves.
            eval = t / flyingTime;
            currentPos = transform.position;
            currentPos.x = Mathf.LerpUnclamped(goUpEndPos.x, targetPos.x, _FlyXCurve.Evaluate(eval));
            currentPos.y = Mathf.LerpUnclamped(goUpEndPos.y, targetPos.y, _FlyYCurve.Evaluate(eval));
            transform.position = currentPos;
            yield return null;
        }
        while (eval < 1f);

        Finished(false);
        yield return null;
    }

    public void ForceFinished()
    {
        if (_flyCoroutine != null)
        {
            StopCoroutine(_flyCoroutine);
        }
        // A forced finish leaves the label where it is, then refreshes the damage and hides it
        // like a normal finish.
        Finished(true);
    }

    private void Finished(bool forced)
    {
        // Damage is refreshed only when the label finishes or is forced to finish, not when it
        // appears.
        GameLogic.CurrentInGameUI.UpdateDamage();
        gameObject.SetActive(false);
    }
}
