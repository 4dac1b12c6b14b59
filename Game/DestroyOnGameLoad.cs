/*
 * Waits until GameManager.Instance exists, then waits delay more seconds, then destroys this
 * object.
 */
using UnityEngine;
using System.Collections;

public class DestroyOnGameLoad : MonoBehaviour
{
	public float delay;
	
	IEnumerator Start()
	{
		while(GameManager.Instance == null) yield return null;
		yield return new WaitForSeconds(delay);
		Destroy(gameObject);
	}
}
