// Stand-in for UITexture (NGUI, Tasharen): a widget that holds the texture, material and shader set on it; it draws nothing, so it has no draw call.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Material material;
	public Shader shader;
}
