/// <summary>
/// Tween groups of the XP bar, the XP particles, the season popup and the migration receptor,
/// cast to int for PlayTweens. normal is the default group (0) of a tweener.
/// </summary>
public enum TweenID
{
	normal = 0,
	fill,
	show,
	receptor,
	receptor_reset,
}
