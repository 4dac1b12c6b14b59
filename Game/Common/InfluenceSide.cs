namespace Common
{
	/// <summary>
	/// An empty side cell in the Influences sheet reads as Both.
	/// </summary>
	public enum InfluenceSide
	{
		Both,
		Enemy,
	}
}
