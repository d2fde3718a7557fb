/*
 * RemoteConfigVariables holds the remote config key names and their default values.
 * FirebaseRemoteConfig registers those defaults with Firebase Remote Config and fetches from the
 * server. When the fetch ends, on the main thread, it activates the fetched values, raises
 * OnConfigActivatedImmadiately and logs each default key with its current value. The object
 * persists across scene loads. A PlayerPrefs flag lets Initialize activate stored fetched values
 * at startup and raise OnConfigActivatedAtNextRun one frame later; both writes in this class set
 * that flag to -1.
 */
using Firebase.RemoteConfig;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RemoteConfigVariables
{
    /// <summary>
    /// Its default is the string "false", while the other flags use bool constants.
    /// </summary>
    public const string FirebaseRemoteConfigEnabled = "remoteConfig_enabled";
    public const string PROPERTY_UPGRADEABLE_GIFT_ENABLED = "upgradeable_gift_enabled";
    public const string PROPERTY_NUM_BOXES_TO_BONUS = "num_boxes_to_bonus";
    public const string PROPERTY_BONUS_MAX_LEVEL = "bonus_max_level";
    public const string PROPERTY_BONUS_MAX_LEVEL_OFFSET = "bonus_max_level_offset";
    public const string PROPERTY_MERGABLE_ITEMS_SHOP_LEVEL_OFFSET = "mergable_items_shop_level_offset";
    public const string PROPERTY_MERGABLE_ITEMS_PRICE_COEFFICIENT = "mergable_items_price_coefficient";
    public const string PROPERTY_GENERIC_BONUS_CAPPING = "generic_bonus_capping";
    public const string PROPERTY_INTERSTITIALS_ENABLED = "interstitials_enabled";

    // default config variables
    public const double VARIABLE_BONUS_MAX_LEVEL = 9;
    public const double VARIABLE_NUM_BOXES_TO_BONUS = 6;
    public const double VARIABLE_BONUS_MAX_LEVEL_OFFSET = 4;
    public const bool VARIABLE_UPGRADEABLE_GIFT_ENABLED = true;
    public const double VARIABLE_PROPERTY_MERGABLE_ITEMS_SHOP_LEVEL_OFFSET = 3;
    public const double VARIABLE_PROPERTY_MERGABLE_ITEMS_PRICE_COEFFICIENT = 1.15;
    public const double VARIABLE_GENERIC_BONUS_CAPPING = 7200;
    public const bool VARIABLE_INTERSTITIALS_ENABLED = false;

}


public class FirebaseRemoteConfig : MonoBehaviour
{
    private const string ACTIVATE_REMOTE_CONFIG_KEY = "ActivateRemoteConfig";

    public static event System.Action OnConfigActivatedImmadiately;
    public static event System.Action OnConfigActivatedAtNextRun;

    Dictionary<string, object> _configDefaults;

    void Awake()
    {
        // Keeps this component alive across scene loads so fetch continuations and events keep
        // their target.
        DontDestroyOnLoad(gameObject);
        // FinishFetch logs from the defaults table, so the defaults are set before the first fetch.
        InitializeStandards();
        FetchData();
    }

    public void Initialize()
    {
        InitializeStandards();

        // Check for activation request
        if (PlayerPrefs.GetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1) > 0)
        {
            // This runs only when the flag is above 0. A missing key reads as -1, so a first run
            // skips it, and the flag is reset so the activation happens once.
            Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
            PlayerPrefs.SetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1);
            StartCoroutine(DelayedConfigActivatedAtNextRunEvent());
        }

        FetchData();
    }

    private IEnumerator DelayedConfigActivatedAtNextRunEvent()
    {
        // Waits one frame before raising the event, so handlers added later in the current frame
        // still receive it.
        yield return null;
        if (OnConfigActivatedAtNextRun != null)
        {
            OnConfigActivatedAtNextRun();
        }
    }

    /// <summary>
    /// Called from Awake, from Initialize and from FirebaseStartup.Start. Each call replaces the
    /// table with the same contents.
    /// </summary>
    public void InitializeStandards()
    {
		// Set default values
		_configDefaults = new Dictionary<string, object>
        {
            { RemoteConfigVariables.FirebaseRemoteConfigEnabled, "false" },

            { RemoteConfigVariables.PROPERTY_UPGRADEABLE_GIFT_ENABLED, RemoteConfigVariables.VARIABLE_UPGRADEABLE_GIFT_ENABLED },
            { RemoteConfigVariables.PROPERTY_BONUS_MAX_LEVEL, RemoteConfigVariables.VARIABLE_BONUS_MAX_LEVEL },
            { RemoteConfigVariables.PROPERTY_NUM_BOXES_TO_BONUS, RemoteConfigVariables.VARIABLE_NUM_BOXES_TO_BONUS },
            { RemoteConfigVariables.PROPERTY_BONUS_MAX_LEVEL_OFFSET, RemoteConfigVariables.VARIABLE_BONUS_MAX_LEVEL_OFFSET },
            { RemoteConfigVariables.PROPERTY_MERGABLE_ITEMS_SHOP_LEVEL_OFFSET, RemoteConfigVariables.VARIABLE_PROPERTY_MERGABLE_ITEMS_SHOP_LEVEL_OFFSET },
            { RemoteConfigVariables.PROPERTY_MERGABLE_ITEMS_PRICE_COEFFICIENT, RemoteConfigVariables.VARIABLE_PROPERTY_MERGABLE_ITEMS_PRICE_COEFFICIENT },
            { RemoteConfigVariables.PROPERTY_GENERIC_BONUS_CAPPING, RemoteConfigVariables.VARIABLE_GENERIC_BONUS_CAPPING },
            { RemoteConfigVariables.PROPERTY_INTERSTITIALS_ENABLED, RemoteConfigVariables.VARIABLE_INTERSTITIALS_ENABLED },
        };

        // With defaults registered, GetConfigValue returns these values before any fetch activates
        // and for keys the server does not send.
        Firebase.RemoteConfig.FirebaseRemoteConfig.SetDefaults(_configDefaults);
    }

    private void SetDeveloper()
    {
        // DEVELOPER MODE
        Firebase.RemoteConfig.FirebaseRemoteConfig.Settings = new ConfigSettings
        {
            IsDeveloperMode = true
        };
    }

    /// <summary>
    /// Static, so callers such as AdsDisplayer can read values without a reference to this
    /// component.
    /// </summary>
    public static ConfigValue GetConfigValue(string key)
    {
        return Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key);
    }

    private void FetchData()
    {
        // The continuation runs whether the fetch fails or succeeds, and Loom hands it to the main
        // thread; the fetched values are activated either way, so cached values become active.
        Loom.Initialize();
        Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync().ContinueWith(ante => Loom.QueueOnMainThread(FinishFetch));
    }

    private void FinishFetch()
    {
        Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
        // Clearing the flag after activating means Initialize will not activate again on the next
        // run.
        PlayerPrefs.SetInt(ACTIVATE_REMOTE_CONFIG_KEY, -1);
        if (OnConfigActivatedImmadiately != null)
        {
            OnConfigActivatedImmadiately();
        }
        Debug.Log("REMOTE CONFIG - fresh from server or cached");

        LogAllProperties();
    }

    private void LogAllProperties()
    {
        // Only keys in _configDefaults are logged, one per line.
        StringBuilder logString = new StringBuilder();

        foreach (KeyValuePair<string, object> keyValue in _configDefaults)
        {
            AddToLogString(keyValue.Key, logString);
        }

        Debug.Log(logString.ToString());
    }

    private void AddToLogString(string propertyName, StringBuilder logString)
    {
		logString.Append("\n");
        logString.Append(propertyName);
        logString.Append(": ");
        // Each line has the form newline, key, ": ", then the active value as text.
        logString.Append(GetConfigValue(propertyName).StringValue);
    }
}
