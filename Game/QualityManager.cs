/*
 * Picks a graphics quality level once per run from device specs and screen size. The level is
 * applied to Unity's QualitySettings, saved in PlayerPrefs, and announced with QUALITY_CHANGED. It
 * is also kept in a static field so QualitySelector can read and change it.
 */
using UnityEngine;
using System;

public class QualityManager : MonoBehaviour {

	public enum QualityLevel
	{
		/// <summary>
		/// Values are cast directly to QualitySettings indices, so their order must match the
		/// project's quality levels. Max is an alias of Good.
		/// </summary>
		High = 0,
		Good = 1,
		Max = Good,
	}

	[Serializable]
	public class QualityRange
	{
		public QualityLevel level;
		public int cpuCount;
		public int memorySize;
		public int GfxMemSize;
	}

	[Serializable]
	public class QualityiOSRange
	{
		public QualityLevel level;
	}

	public QualityRange[] ranges;

	private static QualityLevel qualityLevel;
	private static bool autoQualitySettings = true;
	
	void Awake()
	{
		// The static flag means detection runs only for the first QualityManager to wake in a run.
		if (autoQualitySettings) {
			autoQualitySettings = false;
		
			int cpuCount = 8;
			int memorySize = 512;
			int gfxmemorySize = 300;
			int cpuspeed = 2800;
	
			bool qualitySetted = false;
	
			memorySize = SystemInfo.systemMemorySize;
			cpuCount = SystemInfo.processorCount;
			gfxmemorySize = SystemInfo.graphicsMemorySize;
			cpuspeed = SystemInfo.processorFrequency;
			
			Debug.Log ("QualityManager.SetQualityLevel : memory=" + memorySize + 
			           ", cpus=" + cpuCount + 
			           ", gfxmem=" + gfxmemorySize + 
			           ", cpuSpeed=" + (cpuspeed / 1000f) + " GHz");
			
			int width = Screen.width;
			int height = Screen.height;
			float inch = Mathf.Sqrt(width * width + height * height);
			inch /= Screen.dpi;
			Debug.Log ("QualityManager.SetQualityLevel : width=" + width + ", height=" + height + ", dpi=" + Screen.dpi + 
			           ", inch=" + inch);
			
			
			// Ranges are checked in array order. The first range whose CPU count, memory and
			// graphics memory minimums are all met wins, so stricter ranges go first.
			foreach(QualityRange qr in ranges) {
				if(cpuCount >= qr.cpuCount && memorySize >= qr.memorySize && gfxmemorySize >= qr.GfxMemSize) {
					SetQualityLevel(qr.level);
					qualitySetted = true;
					break;
				}
			}
			
			// A diagonal over 5.5 inches forces High whatever range matched. Example: 1080x1920 at
			// 400 dpi is about 2203 pixels, or 5.51 inches, so the result is High.
			if(inch > 5.5f) {
				SetQualityLevel(QualityLevel.High);
				qualitySetted = true;
			}
			
			if(!qualitySetted) {
				SetQualityLevel(QualityLevel.High);
			}
		}
	}

	public static void SetQualityLevel(QualityLevel level)
	{
		UnityEngine.Debug.Log ("QualityManager.SetQualityLevel : level=" + level);
		
		qualityLevel = level;
		QualitySettings.SetQualityLevel ((int)level, true);
		PlayerPrefs.SetInt ("QualityLevel", (int)level);
		Messenger.Broadcast (MessengerEventsEnum.QUALITY_CHANGED);
	}
	
	public static QualityLevel GetQualityLevel()
	{
		return qualityLevel;
	}

	/// <summary>
	/// Only removes the saved level; nothing here runs detection again.
	/// </summary>
	public static void AutoQualityLevel()
	{
		if (PlayerPrefs.HasKey ("QualityLevel"))
						PlayerPrefs.DeleteKey ("QualityLevel");
	}
}
