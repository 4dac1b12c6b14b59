/*
 * Turns on landscape autorotation and turns off portrait. It then loads the GameFlow scene in the
 * background and holds back its activation until the configured delay, in seconds, has passed
 * since Start.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
	public float delay;

	private DateTime startTime;

	private void Start()
	{
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;

		StartCoroutine(GameFlow());
		// Setting this after StartCoroutine still works because the coroutine first yields at
		// WaitForEndOfFrame, before it reads the start time.
		startTime = DateTime.Now;

        Debug.Log("[Profiling] Splash Start");
	}

	private IEnumerator GameFlow()
	{
		yield return new WaitForEndOfFrame();

		AsyncOperation asyncOp = SceneManager.LoadSceneAsync("GameFlow");

		while (!asyncOp.isDone)
		{
			asyncOp.allowSceneActivation = (DateTime.Now - startTime).TotalSeconds >= delay;
			Debug.Log("Loading " + (asyncOp.progress * 100) + "%");
			yield return null;
		}
	}
}
