/*
 * Runs callbacks keyed by string ID on one scene instance: after a delay on this manager's own
 * scaled or unscaled clock, repeatedly, or once a wall-clock DateTime has passed. It also converts
 * DateTimes to and from Unix-epoch seconds and stores them in ObscuredPrefs. The Timer coroutine
 * started in Start advances both clocks every frame, and delayed jobs wait until their clock
 * passes a target computed when they were scheduled. An ID sits in _coroutines while its job runs
 * and is freed when it finishes, so it cannot be scheduled again before then; all static members
 * go through _instance, which Awake sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class MergeTimeManager : MonoBehaviour
{
    #region DataStructures
    private Dictionary<string, Coroutine> _coroutines = new Dictionary<string, Coroutine>();

    public enum TimeMode { UNSCALED_TIME, SCALED_TIME }
    /// <summary>
    /// Values are milliseconds between checks in RunOnceAt: LOW polls every 1 s, MEDIUM every 0.1
    /// s, HIGH every 0.016 s.
    /// </summary>
    public enum Precision { LOW = 1000, MEDIUM = 100, HIGH = 16 }

    #endregion

    #region Members

    private static MergeTimeManager _instance;
    private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// default(DateTime), returned by GetTimeStampForKey when the key holds nothing.
    /// </summary>
    private static readonly DateTime s_defaultDate = default;
    private static float _timeScale = 1.0f;

    private float _timeSinceStart;
    private float _unscaledTimeSinceStart;
    private bool _isPaused;

    #endregion

    #region Properties

    /// <summary>
    /// Zero while paused, otherwise Time.deltaTime times the static TimeScale; it feeds the scaled
    /// clock, so TimeScale 2 makes scaled delays elapse twice as fast.
    /// </summary>
    public static float DeltaTime => _instance._isPaused ? 0f : Time.deltaTime * TimeScale;
    public static float TimeScale { get => _timeScale; set => _timeScale = value; }

    #endregion

    #region PublicMethods

    public static void RunOnceAt(DateTime time, string id, Precision precision, Action action)
    {
        if (_instance._coroutines.ContainsKey(id))
        {
            Debug.LogError("Coroutine with same id exist");
            return;
        }

        _instance._coroutines.Add(id, _instance.StartCoroutine(_instance.RunAtSpecifiedTime(time, id, action, precision)));
    }

    public static void RunOnceAfter(float seconds, string id, TimeMode timeMode, Action action)
    {
        if (_instance._coroutines.ContainsKey(id))
        {
            Debug.LogError("Coroutine with same id exist");
            return;
        }

        switch (timeMode)
        {
            case TimeMode.SCALED_TIME:
                // The target is the clock now plus seconds, and firing needs the clock to pass it
                // strictly: clock 10 and seconds 2 fire on the first frame the clock exceeds 12.
                _instance._coroutines.Add(id, _instance.StartCoroutine(_instance.ScaledTimedFunc(_instance._timeSinceStart + seconds, id, action)));
                break;
            case TimeMode.UNSCALED_TIME:
                _instance._coroutines.Add(id, _instance.StartCoroutine(_instance.UnscaledTimedFunc(_instance._unscaledTimeSinceStart + seconds, id, action)));
                break;
        }
    }

    /// <summary>
    /// The repeating entry is never removed: the inner runs get no id, so the id stays taken while
    /// repeats continue.
    /// </summary>
    public static void RunRepeatlyAfter(float seconds, float repeatAfter, string id, TimeMode timeMode, Action action)
    {
        if (_instance._coroutines.ContainsKey(id))
        {
            Debug.LogError("Coroutine with same id exist");
            return;
        }

        switch (timeMode)
        {
            case TimeMode.SCALED_TIME:
                _instance._coroutines.Add(id, _instance.StartCoroutine(_instance.ScaledRepeatedTimedFunc(_instance._timeSinceStart + seconds, repeatAfter, id, action)));
                break;
            case TimeMode.UNSCALED_TIME:
                _instance._coroutines.Add(id, _instance.StartCoroutine(_instance.UnscaledRepeatedTimedFunc(_instance._unscaledTimeSinceStart + seconds, repeatAfter, id, action)));
                break;
        }
    }

    public static double GetTimestamp(DateTime fromDate)
    {
        // A Local or Unspecified kind is converted to UTC before subtracting.
        return fromDate.ToUniversalTime().Subtract(s_epoch).TotalSeconds;
    }

    public static DateTime GetDateFromTimestamp(double timeStamp)
    {
        // Returns local time; GetTimestamp converts back to UTC, so a timestamp survives the round
        // trip.
        return s_epoch.AddSeconds(timeStamp).ToLocalTime();
    }

    public static void SaveTimeStampForKey(DateTime timeStamp, string key)
    {
        // ToBinary keeps the DateTimeKind, so the value reads back with the same kind; Save writes
        // it out at once.
        ObscuredPrefs.SetString(key, timeStamp.ToBinary().ToString());
        ObscuredPrefs.Save();
    }

    public static DateTime GetTimeStampForKey(string key)
    {
        string timeStampString = ObscuredPrefs.GetString(key, string.Empty);

        // A missing or empty key gives default(DateTime); a stored string that is not a number
        // makes long.Parse throw.
        return string.IsNullOrEmpty(timeStampString) ? s_defaultDate : DateTime.FromBinary(long.Parse(timeStampString));
    }

    #endregion

    #region UnityMethods

    void Awake()
    {
        // Every copy sets _instance to the one FindObjectOfType returns, so static calls made
        // before any Awake throw on the null instance.
        _instance = FindObjectOfType<MergeTimeManager>();
    }

    private void Start()
    {
        StartCoroutine(Timer());
    }

    #endregion

    #region PrivateMethods

    private IEnumerator Timer()
    {
        while (true)
        {
            _timeSinceStart += DeltaTime;
            _unscaledTimeSinceStart += Time.unscaledDeltaTime;
            yield return null;
        };
    }

    private IEnumerator ScaledTimedFunc(float destTime, string id, Action action)
    {
        yield return new WaitUntil(() => _timeSinceStart > destTime);
        action?.Invoke();
        FinishCoroutine(id);
    }

    private IEnumerator UnscaledTimedFunc(float destTime, string id, Action action)
    {
        yield return new WaitUntil(() => _unscaledTimeSinceStart > destTime);
        action?.Invoke();
        FinishCoroutine(id);
    }

    private IEnumerator ScaledRepeatedTimedFunc(float destTime, float interval, string id, Action action)
    {
        // Inner runs get a null ID, so their finish removes nothing; each repeat targets the clock
        // at the previous firing plus interval, e.g. seconds 5 and repeatAfter 2 fire near 5, 7
        // and 9.
        yield return StartCoroutine(ScaledTimedFunc(destTime, null, action));
        while (true)
        {
            yield return StartCoroutine(ScaledTimedFunc(_timeSinceStart + interval, null, action));
        }
    }

    private IEnumerator UnscaledRepeatedTimedFunc(float destTime, float interval, string id, Action action)
    {
        yield return StartCoroutine(UnscaledTimedFunc(destTime, null, action));
        while (true)
        {
            yield return StartCoroutine(UnscaledTimedFunc(_unscaledTimeSinceStart + interval, null, action));
        }
    }

    private IEnumerator RunAtSpecifiedTime(DateTime specifiedTime, string id, Action action, Precision precision)
    {
        float checkInterval = (int)precision / 1000f;
        while (true)
        {
            yield return new WaitForSeconds(checkInterval);
            // Checked only after the first wait, so a time already past fires after one interval;
            // DateTime comparison ignores Kind, so specifiedTime is compared as local time, and
            // WaitForSeconds follows Time.timeScale.
            if (specifiedTime < DateTime.Now)
            {
                break;
            }
        }

        action?.Invoke();
        FinishCoroutine(id);
    }

    private void FinishCoroutine(string id)
    {
        if (id != null && _instance._coroutines.ContainsKey(id))
        {
            _instance._coroutines.Remove(id);
        }
    }

    #endregion
}
