using System.Linq;
using UnityEngine;

/// <summary>
/// The countdown shown before a tournament battle starts. Its tweens play on their own once it is
/// instantiated; lastTween is the one that ends last, whose onFinished launches the battle.
/// </summary>
public class TournamentCountdownView : MonoBehaviour
{
	[Lanes.Comment("The tween that ends the countdown. When empty, the tween of the view that ends last.")]
	public UITweener lastTween;

	void Awake()
	{
		if (lastTween == null)
		{
			lastTween = GetComponentsInChildren<UITweener>(true)
				.OrderByDescending(tween => tween.delay + tween.duration)
				.FirstOrDefault();
		}
	}
}
