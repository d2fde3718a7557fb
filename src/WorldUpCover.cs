/*
 * Animation events for the world-change cover. When the screen is fully black, it switches to a
 * blank scene, loads the current world's scene asynchronously and shows the next-level
 * notification once loading ends. When the cover has cleared, it lets the fight manager spawn the
 * enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldUpCover : MonoBehaviour
{
    private AsyncOperation _load;

    public void Evt_AllBlack()
    {
        SceneManager.LoadScene("BlankScene");
        _load = SceneManager.LoadSceneAsync(ProgressInfo.Worlds[GameLogic.CurrentWorld].SceneName);
        StartCoroutine(WaitForLoad());
    }

    public void Evt_AllClear()
    {
        GameLogic.CurrentFightManager.WorldUpFinishedSpawnEnemy();
    }

    private IEnumerator WaitForLoad()
    {
        while (!_load.isDone)
        {
            yield return null;
        }
        GameLogic.CurrentInGameUI.NotificationNextLevel(GameLogic.CurrentFightLevel, ProgressInfo.Worlds[GameLogic.CurrentWorld].WorldName);
    }
}
