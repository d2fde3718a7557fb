/*
 * Loads the scene named for the current world when it starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadCurrentWorld : MonoBehaviour
{
    public void Start()
    {
        SceneManager.LoadScene(ProgressInfo.Worlds[GameLogic.CurrentWorld].SceneName);
    }
}
