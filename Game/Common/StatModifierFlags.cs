/*
 * Flags combine by bitwise or, each on its own bit; None is the empty set.
 */
namespace Common
{
	[System.Flags]
	public enum StatModifierFlags
	{
		None = 0,
		Stack = 1 << 0,
		Override = 1 << 1,
		Infect = 1 << 2,
		Interruptible = 1 << 3,
	}
}
