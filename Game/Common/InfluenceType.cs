/*
 * Kinds of influence, numbered from 0 in order, so Area is the default value.
 */
namespace Common
{
	public enum InfluenceType
	{
		Area,
		PotentialTarget,
		BothLanesArea,
	}
}
