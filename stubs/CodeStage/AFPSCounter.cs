// Stand-in for AFPSCounter (Advanced FPS Counter, Code Stage): the on-screen frame-rate counter; AddToScene puts one counter object in the scene, which shows nothing.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public class AFPSCounter : MonoBehaviour
	{
		public static AFPSCounter Instance { get; private set; }

		public static AFPSCounter AddToScene()
		{
			if (Instance == null)
				new GameObject("Advanced FPS Counter").AddComponent<AFPSCounter>();
			return Instance;
		}

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}
	}
}
