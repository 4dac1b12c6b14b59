/*
 * Loads the named scene asynchronously on click. Clicks are ignored until delay seconds after
 * Start, and only the first click after that counts, because listening is cleared.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnClick : MonoBehaviour
{
    public float delay = 0f;
    public string scene;
    bool listening = false;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);
        listening = true;
    }

    void OnClick()
    {
        if (listening)
        {
            listening = false;
            SceneManager.LoadSceneAsync(scene);
        }        
    }
}
