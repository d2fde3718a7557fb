/*
 * A shop panel that shows and hides its own GameObject. On the first open it creates one entry
 * from the prefab under the container for each asset in ProgressInfo.AscendUpgradeScriptables,
 * matched by index.
 */
using Galnovia.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class AscendCurrencyShop : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup _MainCanvasGroup;
    [SerializeField]
    private Transform _ItemsContainer;
    [SerializeField]
    private GameObject _AscendCurrencyShopEntryPrefab;

    private AscendCurrencyShopEntry[] _ascendCurrencyShopEntries;

    private bool _open;
    private bool _setup;

    /// <summary>
    /// Each call creates a full new set of entries, which is why AscendCurrencyShopButton calls it
    /// only while _setup is still false.
    /// </summary>
    public void Setup()
    {
        _ascendCurrencyShopEntries = new AscendCurrencyShopEntry[ProgressInfo.AscendUpgradeScriptables.Length];

        for (int i = 0; i < _ascendCurrencyShopEntries.Length; i++)
        {
            _ascendCurrencyShopEntries[i] = Instantiate<GameObject>(_AscendCurrencyShopEntryPrefab, _ItemsContainer, false).GetComponent<AscendCurrencyShopEntry>();
            _ascendCurrencyShopEntries[i].SetupAscendCurrencyShopEntry(ProgressInfo.AscendUpgradeScriptables[i]);
        }
    }

    public void AscendCurrencyShopButton()
    {
        if (!_open)
        {
            if (!_setup)
            {
                Setup();
                _setup = true;
            }
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
        // Flipped after each branch, so _open matches the active state just set.
        _open = !_open;
    }
}
