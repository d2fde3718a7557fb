/*
 * Starts Firebase at launch. Start registers the remote config defaults, then checks Firebase
 * dependencies asynchronously. If they are available, on the main thread it enables analytics,
 * sets the initialized flag, raises OnInitialized and tells the remote config component to
 * initialize and fetch.
 */
using Firebase;
using System;
using UnityEngine;

public class FirebaseStartup : MonoBehaviour
{
    [SerializeField]
    private FirebaseRemoteConfig _FirebaseRemoteConfig;

    private static bool _isAnalyticsEnabled = true;

    private static bool s_isFirebaseInitialized;
    public static bool IsFirebaseInitialized() { return s_isFirebaseInitialized; }

    public static event System.Action OnInitialized;

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        // Registering defaults before the asynchronous check means config reads return default
        // values while the check is still running.
        _FirebaseRemoteConfig.InitializeStandards();

        StartFirebase();
    }

    public void StartFirebase() {
        if (_isAnalyticsEnabled)
        {
            Loom.Initialize();
            // Loom hands the continuation to the main thread, so the Unity and event calls in
            // OnDependenciesProcessed do not run on the task thread.
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => Loom.QueueOnMainThread(() => OnDependenciesProcessed(task.Result)));
        }
    }

    private void OnDependenciesProcessed(DependencyStatus status) {

        // Any other status only logs an error; IsFirebaseInitialized stays false and no config
        // fetch starts from here.
        if (status == DependencyStatus.Available)
        {
            InitializeFirebase();

            // after initializing firebase - fetch the remote config
            _FirebaseRemoteConfig.Initialize();
        }
        else
        {
            Debug.LogError("Could not resolve all Firebase dependencies: " + status);
        }
    }

    private void InitializeFirebase()
    {
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

        // The flag is set before OnInitialized fires, so handlers that check IsFirebaseInitialized
        // see true.
        s_isFirebaseInitialized = true;

        if (OnInitialized != null)
        {
            OnInitialized();
        }
    }
}
