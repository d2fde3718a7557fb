/*
 * Animation-event receiver for the level notification. Both events ask the fight manager to clear
 * the black cover during a world change, and the finish event also hides the notification.
 */
using UnityEngine;

public class NotificationLevel : MonoBehaviour
{
    public void Evt_NotificationLevelFinished()
    {
        if (GameLogic.CurrentFightManager.WorldUp)
            GameLogic.CurrentFightManager.NotificationLevelClearBlack();
        gameObject.SetActive(false);
    }

    public void Evt_NotificationLevelClearBlack()
    {
        if (GameLogic.CurrentFightManager.WorldUp)
            GameLogic.CurrentFightManager.NotificationLevelClearBlack();
    }
}
