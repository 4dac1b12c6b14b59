/*
 * Colors a GenericBar's main and lost sliders and its division sprites by whether a team is the
 * player's. It can also switch to gain colors when a value rises. The model overload of Initialize
 * stores the model, applies the team setup and resets memory. OnValueAdjusted reads model.team, so
 * with useGainedColorsWhenHealed set it relies on that overload having run.
 */
using UnityEngine;

public class StatBar : GenericBar
{
	public bool useGainedColorsWhenHealed = false;
	public Common.GameObject model;
	public bool usePastBarForEnemies = true;

	public virtual Color PlayerColor { get; protected set; }
	public virtual Color EnemyColor { get; protected set; }

	public virtual Color DivisionPlayerColor { get; protected set; }
	public virtual Color DivisionEnemyColor { get; protected set; }

	public virtual Color LostPlayerColor { get; protected set; }
	public virtual Color LostEnemyColor { get; protected set; }

	public virtual Color GainedPlayerColor { get; protected set; }
	public virtual Color GainedEnemyColor { get; protected set; }

	/// <summary>
	/// The model is stored before the team overload runs, and memory is reset only after the colors
	/// are set.
	/// </summary>
	public void Initialize(Common.GameObject _model, float sliderLostInit = 1f)
	{
		model = _model;
		Initialize (model.team, sliderLostInit);
		ResetMemory ();
	}

	public void Initialize(Common.PlayerTeam team, float sliderLostInit = 1f)
	{
		// Awake is forced if it has not run yet, so Initialize also works when it is called before
		// Unity wakes the component.
		if (!awoken)
			Awake ();

		if(team == GameManager.Instance.GetPlayerTeam())
		{
			if(slider)
				{slider.foregroundWidget.color = PlayerColor; slider.value = 1f;}
			if(sliderLost)
				{sliderLost.foregroundWidget.color = LostPlayerColor; sliderLost.value = sliderLostInit;}

			if (divisionPrefab)
				divisionPrefab.GetComponent<UISprite>().color = DivisionPlayerColor;
			if (divisionBigPrefab)
				divisionBigPrefab.GetComponent<UISprite>().color = DivisionPlayerColor;

			useLostBar = true;
		}
		else
		{
			// The player always uses the lost bar, while enemies use it only when
			// usePastBarForEnemies is set.
			useLostBar = usePastBarForEnemies;
			
			if(slider)
				{slider.foregroundWidget.color = EnemyColor; slider.value = 1f;}
			if(sliderLost)
				{sliderLost.foregroundWidget.color = LostEnemyColor; sliderLost.value = 1f;}

			if (divisionPrefab)
				divisionPrefab.GetComponent<UISprite>().color = DivisionEnemyColor;
			if (divisionBigPrefab)
				divisionBigPrefab.GetComponent<UISprite>().color = DivisionEnemyColor;
		}		
	}

	protected override void OnValueAdjusted(float value, float? pastValue)
	{
		// Nothing changes without a previous value or without both sliders.
		if (pastValue.HasValue)
		if(slider && sliderLost)
		{
			var healed = value > pastValue;

			if(useGainedColorsWhenHealed)
			{
				// Example: value 0.6 after 0.4 counts as healed, so the bar is inverted. The main
				// slider takes the gain color and the lost slider the normal color. A drop
				// restores the normal and lost colors.
				inverted = healed;

				if(model.team == GameManager.Instance.GetPlayerTeam())
				{
					slider.foregroundWidget.color = !healed ? PlayerColor : GainedPlayerColor;
					sliderLost.foregroundWidget.color = !healed ? LostPlayerColor : PlayerColor;
				}
				else
				{
					slider.foregroundWidget.color = !healed ? EnemyColor : GainedEnemyColor;
					sliderLost.foregroundWidget.color = !healed ? LostEnemyColor : EnemyColor;
				}

			}
		}
	}
}
