/*
 * Do deactivates this GameObject at once when delay is zero or negative, and otherwise after delay
 * seconds in a coroutine.
 */
using System.Collections;
using UnityEngine;

public class Deactivate : MonoBehaviour
{
	public float delay;
	
	IEnumerator DeactivateAfter(float t)
	{
		yield return new WaitForSeconds(t);
		gameObject.SetActive(false);
	}
	
	public void Do()
	{
		if(delay > 0)
		{
			StartCoroutine(DeactivateAfter(delay));
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
