/*
 * Shows one rounded damage number in a color and plays one of several animator variants on it.
 */
using UnityEngine;
using UnityEngine.UI;
using Galnovia.Helpers;

namespace Fight {
    public class DamageFloater : MonoBehaviour {

        [SerializeField]
        private Animator _MainAnimator;
        [SerializeField]
        private Text _Text;

        public void SetupDamageFloater(double damage, Color color, int animation) {

            // Rounds to a whole number before suffix formatting, e.g. 12.6 becomes 13.
            damage = System.Math.Round(damage, 0);
            _Text.text = damage.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);
            _Text.color = color;
            gameObject.SetActive(true);
            // Chooses the animation variant; EnemyAppearance passes a value from 0 up to, but not
            // including, its maximum.
            _MainAnimator.SetFloat("AnimationType", animation);
            _MainAnimator.Update(0.0001f);
        }

        public void Evt_Finished() {
            gameObject.SetActive(false);
        }
    }
}
