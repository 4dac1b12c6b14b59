using UnityEngine;

/// <summary>
/// Popup telling a top-three tournament player which collectible they won: its image, its
/// description, and a tutorial hint shown the first time one is owned.
/// </summary>
public class TournamentPopupCollectible : MonoBehaviour
{
	public UISprite img;
	public UILabel textDesc;
	public GameObject tutorial;
}
