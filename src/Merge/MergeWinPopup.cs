/*
 * Shows the win popup and, on close through the button or the back action, hands the board back
 * through BoardUsable and hides; _active makes repeated closes do nothing.
 */
using UnityEngine;

namespace Merge
{
	public class MergeWinPopup : MonoBehaviour
	{
		bool _active;
		public void ShowWinPopup()
		{
			_active = true;
			this.gameObject.SetActive(true);
			
			
		}

		public void Evt_WinButtonClicked()
		{
			ClosePopup();
		}
		

		public void ClosePopup()
		{
			if (_active)
			{
				GameLogic.CurrentMergeManager.BoardUsable();
				_active = false;
				this.gameObject.SetActive(false);
				
			}
		}

		public void BackButtonLogic()
		{
			Evt_WinButtonClicked();
		}
	}
}
