/*
 * Handles the Escape key (the device back button) each frame with a fixed priority. A popup that
 * asks for back handling gets it first, then an open shop is closed, and otherwise a quit
 * confirmation popup is shown. Only one of these runs per press.
 */
using System;
using UnityEngine;
using AudioLogic;

public class BackButtonLogic : MonoBehaviour
{
    static Action _disableAction;
    static Action _disableCallbackAction;

    // Update is called once per frame
    void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding it does not trigger
        // repeatedly.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Temporary check for generic dialogs
            if (MergePopupManager.Instance.BackButtonLogicRequired)
            {
                MergePopupManager.Instance.BackButtonLogic();
            }
            // Temporary check for the shop screen
            else if (GameLogic.CurrentInGameUI.IsShopOpen)
            {
                GameLogic.CurrentInGameUI.ForceCloseShop();
            }
            // All other cases - ask before exiting the game.
            else
            {
                OpenExitPanel();
            }
        }
    }

    void OpenExitPanel()
    {
        // Both buttons hide the popup on click and play the click sound; YES also calls
        // Application.Quit, which has no effect in the Editor.
        MergePopupManager.Instance.ShowGenericPopup(
            MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE,
            "Quit",
            "Do you want to quit the game?",
            new MergeGenericPopup.ButtonAction[]{
                new MergeGenericPopup.ButtonAction{
                    name = "NO",
                    hideOnClick = true,
                    action = delegate(){
                        AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                    }
                },
                new MergeGenericPopup.ButtonAction{
                    name = "YES",
                    hideOnClick = true,
                    action = delegate(){
                        Application.Quit();
                        AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
                    }
                }
            }
        );
    }
}
