// Stand-in for UI2DSprite (NGUI, Tasharen): a widget that holds the Unity sprite set on it; it draws nothing.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	public Sprite sprite2D;
}
