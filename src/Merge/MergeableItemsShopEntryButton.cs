/*
 * Shows one shop price button in one of three looks (active, not enough money, locked). It reports
 * each click to a callback along with the current state. Initialization binds the Button click
 * listener once, either in Awake or on first use.
 */
using Galnovia.Helpers;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Merge {

    public class MergeableItemsShopEntryButton : MonoBehaviour {

        [SerializeField] private GameObject _Active;
        [SerializeField] private GameObject _NotEnoughMoney;
        [SerializeField] private GameObject _Locked;
        [SerializeField] private Text _PriceLabelActive;
        [SerializeField] private Text _PriceLabelInactive;

        private static readonly Color GREYED_FONT = new Color(0.81f, 0.81f, 0.81f);

        private Button _buttonComponent;
        private bool _initialized;
        private MergeableItemsShopEntry.State _currButtonState;
        private Action<MergeableItemsShopEntry.State> _onButtonClick;

        private void Awake() {
            Initialize();
        }

        public void SetData(double price, MergeableItemsShopEntry.State state, Action<MergeableItemsShopEntry.State> onButtonClick = null) {
            // SetData can run before Awake when the object has not yet been active, so the button
            // is set up on demand here.
            if (!_initialized) {
                Initialize();
            }

            _onButtonClick = onButtonClick;

            // Both labels get the same shortened price, so it reads the same in either look.
            _PriceLabelActive.text = price.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);
            _PriceLabelInactive.text = price.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);

            this.SetButtonState(state);
        }

        public void SetButtonState(MergeableItemsShopEntry.State state) {
            if (!_initialized) {
                Initialize();
            }

            // Exactly one of the three objects is shown; a value outside the three states leaves
            // them as they were.
            _currButtonState = state;
            if (state == MergeableItemsShopEntry.State.active) {
                _Active.gameObject.SetActive(true);
                _NotEnoughMoney.gameObject.SetActive(false);
                _Locked.gameObject.SetActive(false);
            }
            else if (state == MergeableItemsShopEntry.State.disabled) {
                _Active.gameObject.SetActive(false);
                _NotEnoughMoney.gameObject.SetActive(true);
                _Locked.gameObject.SetActive(false);
            }
            else if (state == MergeableItemsShopEntry.State.locked) {
                _Active.gameObject.SetActive(false);
                _NotEnoughMoney.gameObject.SetActive(false);
                _Locked.gameObject.SetActive(true);
            }
        }

        private void Initialize() {
            // The guard makes repeated calls harmless, so the click listener is added only once.
            if (_initialized) {
                return;
            }

            _buttonComponent = GetComponent<Button>();
            _buttonComponent.onClick.AddListener(OnButtonClicked);

            // Starts as active until SetButtonState sets it otherwise.
            _currButtonState = MergeableItemsShopEntry.State.active;
            _initialized = true;
        }

        private void OnButtonClicked() {
            if (_onButtonClick != null) {
                // The click always sends the state shown at that moment, even when the look is
                // disabled or locked.
                _onButtonClick(_currButtonState);
            }
        }
    }
}
