/*
 * Fills one row of the mergeable items shop with an item's icon, name, damage and price. It shows
 * either a coin buy button or an ad button. Buy clicks are forwarded to the caller's callback
 * together with the entry's id and the button's state.
 */
using Galnovia.Helpers;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Merge {

    public class MergeableItemsShopEntry : MonoBehaviour {

        /// <summary>
        /// Static, so all entries share one controller; the most recent SetData call sets it for
        /// every entry.
        /// </summary>
        private static MergeableItemsShopController _controller = null;

        [SerializeField] private Image _MainIconImage;
        [SerializeField] private Text _ItemNameLabel;
        [SerializeField] private Text _ItemDamageLabel;
        [SerializeField] private MergeableItemsShopEntryButton _BuyButton;
        [SerializeField] private GameObject _AdvertButton;

        private string _id;
        private Action<string, State> _onBuyClick;
        private MergeItemScriptable _scriptable;

        public enum State {
            active = 1,
            disabled = 2,
            locked = 3
        }

        public void SetData(MergeableItemsShopController controller, string id, MergeItemScriptable scriptable, Sprite itemUnavailableIcon, double price, State state, bool buyForAd, Action<string, State> onBuyClick = null) {
            _controller = controller;
            _id = id;
            _scriptable = scriptable;
            // Items above the highest level reached so far are hidden behind a placeholder icon
            // and "???" texts.
            if (scriptable.Level > GameLogic.CurrentMergeManager.ItemsHighestLevel) {
                _MainIconImage.sprite = itemUnavailableIcon;
                _ItemDamageLabel.text = "??? Spell Power";
                _ItemNameLabel.text = "Unknown";
            } else {
                _MainIconImage.sprite = _scriptable.Icon;
                _ItemNameLabel.text = _scriptable.ItemName;
                _ItemDamageLabel.text = _scriptable.Damage.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3) + " Spell Power";
            }

            _onBuyClick = onBuyClick;

            // The button reports its own state back, and OnBuyButtonClick adds this entry's id.
            _BuyButton.SetData(price, state, OnBuyButtonClick);

            // Exactly one of the ad button and the buy button is visible.
            if (buyForAd) {
                _AdvertButton.SetActive(true);
                _BuyButton.gameObject.SetActive(false);
            } else {
                _AdvertButton.SetActive(false);
                _BuyButton.gameObject.SetActive(true);
            }
        }

        private void OnBuyButtonClick(State buttonState) {
            if (_onBuyClick != null) {
                // Locked or disabled clicks are forwarded too; the callback decides what to do by
                // the state.
                _onBuyClick(_id, buttonState);
            }
        }

        public void Evt_BuyForAdButton() {
            _controller.WatchAdForItem();
        }
    }
}
