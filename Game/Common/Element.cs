/*
 * Three elements, numbered from zero: Fire 0, Nature 1, Water 2.
 */
namespace Common
{
	public enum Element
	{
		Fire,
		Nature,
		Water,
	}
}
