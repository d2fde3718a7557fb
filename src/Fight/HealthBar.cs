/*
 * Shows a health fraction by writing it straight to a UI Image's fill amount.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fight
{
    public class HealthBar : MonoBehaviour
    {
        [SerializeField]
        private Image _HealthBarFill;

        public void SetHealthBar(float fill)
        {
            _HealthBarFill.fillAmount = fill;
        }
    }
}
