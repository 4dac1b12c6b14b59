/*
 * Shows the remaining match time from the simulation frame count at 0.04 s per frame, clamped at
 * zero. For example, a 180 s limit at frame 1500 leaves 120 s, shown as "2:00"; 45 s shows as
 * "45".
 */
using UnityEngine;

public class Hud_GameTime : MonoBehaviour
{
	UILabel label;

	void Awake()
	{
		label = GetComponent<UILabel>();
		label.text = string.Empty;
	}

	void Update()
	{
		GameManager game = GameManager.Instance;

		if (game != null)
		{
			Common.Simulation sim = game.GetSimulation();

			if (sim != null)
			{
				int frame = sim.GetFrame();
				float maxTime = sim.globals.Get("MAX_GAME_DURATION_SECONDS");
				float time = maxTime - frame * 0.04f;

				if (time < 0f)
				{
					time = 0f;
				}

				int minutes = (int)time / 60;
				label.text = (minutes <= 0 ? string.Empty : minutes.ToString() + ":") + ((int)(time - (minutes * 60))).ToString("D2");
			}
		}
	}
}
