/*
 * Starts loading the named scene asynchronously once delay seconds have passed after Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnTimeOut : MonoBehaviour
{
    public float delay = 0f;
    public string scene;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);
        SceneManager.LoadSceneAsync(scene);
    }
}
