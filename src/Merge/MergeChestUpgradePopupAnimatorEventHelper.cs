/*
 * Forwards animator events to the chest upgrade popup: end of intro, and a refresh of its shown
 * data.
 */
using UnityEngine;

namespace Merge {

    public class MergeChestUpgradePopupAnimatorEventHelper : MonoBehaviour {

        [SerializeField] private MergeChestUpgradePopup _popup;

        public void Evt_IntroDone() {
            _popup.IntroDone();
        }

        public void Evt_SwitchData() {
            _popup.UpdateShowChestUpgrade();
        }
    }
}
