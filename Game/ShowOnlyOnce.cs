using UnityEngine;

/// <summary>
/// Show once per run.
/// </summary>
public class ShowOnlyOnce : MonoBehaviour
{
	/// <summary>
	/// Static, so it lasts for the whole run across scene loads. Only the first instance to reach
	/// Start stays visible.
	/// </summary>
	static bool shown;
	
	void Start ()
	{
		if (shown) {
			gameObject.SetActive(false);
		}
		shown = true;
	}
	
	void Update ()
	{
		
	}
}
