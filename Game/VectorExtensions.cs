using UnityEngine;

/// <summary>
/// Component-wise helpers over vectors.
/// </summary>
public static class VectorExtensions
{
	/// <summary>
	/// The vector with each coordinate made non-negative, e.g. a size from two opposite corners.
	/// </summary>
	public static Vector3 Abs(this Vector3 v)
	{
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}
}
