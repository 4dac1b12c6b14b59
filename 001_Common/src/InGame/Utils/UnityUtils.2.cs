using UnityEngine;

namespace InGame.Utils
{
	public static partial class UnityUtils
	{
		/// <summary>
		/// Waits a time of the real clock, whatever Time.timeScale is (a paused game still waits it).
		/// </summary>
		public class WaitForRealSeconds : CustomYieldInstruction
		{
			private readonly float until;

			public WaitForRealSeconds(float seconds)
			{
				until = Time.realtimeSinceStartup + seconds;
			}

			public override bool keepWaiting
			{
				get { return Time.realtimeSinceStartup < until; }
			}
		}
	}
}
