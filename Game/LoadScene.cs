/*
 * Loads the named scene from the inspector's context menu; the scene must be in the build
 * settings.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class LoadScene : MonoBehaviour
{
    public string sceneName;

    [ContextMenu("Load")]
    void Run()
    {
        UnityEngine.Debug.Log("Loading " + sceneName);
        SceneManager.LoadScene(sceneName);
    }
}
