// Stand-in for UIBasicSprite and UISprite (NGUI, Tasharen): a sprite widget holds its atlas, sprite name and fill settings; it draws nothing.
public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	public Type type = Type.Simple;
	public FillDirection fillDirection = FillDirection.Radial360;
	public float fillAmount = 1f;
	public bool invert = false;
	public Flip flip = Flip.Nothing;

	/// <summary>The smallest width the sprite's borders allow: no borders here.</summary>
	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}
