/// <summary>
/// Tween groups of a gacha box prefab, cast to int and compared with UITweener.tweenGroup. ALL is
/// the default group (0) of a tweener, the one every box tweener without a group of its own is in;
/// the create animation has its own group (PlayTweens.Group.GachaBoxCreate).
/// </summary>
public static class TweenTypes
{
	public enum EnumTweens
	{
		ALL = 0,
	}
}
