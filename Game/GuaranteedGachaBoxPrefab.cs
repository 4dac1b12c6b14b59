using UnityEngine;

/// <summary>
/// The parts of a guaranteed box's 3D model that show which hero's tokens it holds: the two sides
/// that carry the hero's picture, and one frame per rarity, of which the box shows the one of the
/// hero's rarity.
/// </summary>
public class GuaranteedGachaBoxPrefab : MonoBehaviour
{
	public Renderer token_side_1;
	public Renderer token_side_2;

	public GameObject frameCommon;
	public GameObject frameRare;
	public GameObject frameEpic;
	public GameObject frameLegendary;
}
