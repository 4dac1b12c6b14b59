/// <summary>
/// Tween group ids named after the animation they play, passed to PlayTweens as they are. The
/// numbers are the tweenGroup set on the tweeners of those prefabs.
/// </summary>
public static class ID_TWEEN
{
	public const int UI_Campaign_Sopa_Wakeup = 110;
	public const int UI_Form_Icons_Loop = 111;
	public const int UI_Form_Icons_Loop_out = 112;
	public const int Anim_PVP_Unlocked = 113;
}
