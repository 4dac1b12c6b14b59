using UnityEngine;

namespace InGame.Utils
{
	/// <summary>
	/// Moves the object's local position from where it is when enabled to localTarget, evenly over
	/// duration seconds, then stays there.
	/// </summary>
	public class MoveLocalPosition : MonoBehaviour
	{
		public Vector3 localTarget;
		public float duration = 1f;

		Vector3 start;
		float elapsed;

		void OnEnable()
		{
			start = transform.localPosition;
			elapsed = 0f;
		}

		void Update()
		{
			elapsed += Time.deltaTime;
			float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
			transform.localPosition = Vector3.Lerp(start, localTarget, t);
		}
	}
}
