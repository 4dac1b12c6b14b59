/*
 * Bit flags that InfluenceHelper tests with & to set an influence's range, lanes, order and
 * targets.
 */
namespace Common
{
	[System.Flags]
	public enum InfluenceFlags
	{
		ElasticTarget = 1 << 0,
		Sort = 1 << 1,
		ForceSameLane = 1 << 2,
		ForceSameLaneValue = 1 << 3,
		All = 1 << 4,
		RegularAttackRange = 1 << 5,
		AffectOnlyChildren = 1 << 6,
		ExtendAreaByLength = 1 << 7,
	}
}
