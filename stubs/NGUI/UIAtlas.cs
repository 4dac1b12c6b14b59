// Stand-in for UIAtlas (NGUI, Tasharen): an atlas asset that UISprite names its sprites in; it holds only its sprite names here (no art).
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public List<string> spriteNames = new List<string>();

	public List<string> GetListOfSprites() { return new List<string>(spriteNames); }
}
