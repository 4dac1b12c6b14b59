using UnityEngine;

/// <summary>
/// Scene singleton that tells where, on screen, the HUD targets sit that collected items fly to
/// (the altar, the avatar, the gems counter, the team button). Custom targets have no fixed object:
/// their callers set the position themselves.
/// </summary>
public class GetWorldPosition : MonoBehaviour
{
	public enum Objects { Altar, AvatarHUD, Custom, Gems, Team }

	public static GetWorldPosition Instance { get; private set; }

	public GameObject altar;
	public GameObject avatarHUD;
	public GameObject gems;
	public GameObject team;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Screen position of the object, through the camera that draws its layer. Custom, or a target
	/// not set in the scene, gives the screen origin.
	/// </summary>
	public Vector3 ofObject(Objects obj)
	{
		GameObject target = null;
		switch (obj)
		{
			case Objects.Altar: target = altar; break;
			case Objects.AvatarHUD: target = avatarHUD; break;
			case Objects.Gems: target = gems; break;
			case Objects.Team: target = team; break;
		}
		if (target == null)
			return Vector3.zero;

		Camera cam = NGUITools.FindCameraForLayer(target.layer);
		if (cam == null)
			return Vector3.zero;
		return cam.WorldToScreenPoint(target.transform.position);
	}
}
