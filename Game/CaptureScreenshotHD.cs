/*
 * Captures screenshots while C is held and, while rec is set, records a frame sequence at a fixed
 * capture rate of 25 frames per game second. The UI camera is hidden unless show_ui is set and is
 * turned back on afterwards.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

public class CaptureScreenshotHD : MonoBehaviour 
{
	public bool show_ui;
	public bool rec;
	public string path = "C:\\";
	private string folder = "C:\\ScreenshotMovieOutput\\";
	public int multiplier = 1;
	public float reactivateDelay = 2.5f;
	private int frameRate = 25;

	UnityEngine.Camera uiCam;

	bool rec_started = false;
	float timeDelta ;
	string currentDir ;
	int counter;

	int old_framerate;



	void Start()
	{
		old_framerate = Time.captureFramerate;
		currentDir = Directory.GetCurrentDirectory();

		Directory.CreateDirectory(folder);

		uiCam = FindObjectOfType<UICamera>().GetComponent<Camera>();
	}

	void Update()
	{
		// GetKey is true on every frame the key is held, so holding C writes one timestamped shot
		// per frame.
		if(Input.GetKey(KeyCode.C)){
			uiCam.enabled = show_ui;

			string str = System.DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff");

			Application.CaptureScreenshot(path +"screenshot_"+ str + ".png", multiplier);

			StartCoroutine(EnableUIRoot());

			counter++;
		}

		if(rec){
			uiCam.enabled = show_ui;
			Time.captureFramerate = frameRate;
			Directory.SetCurrentDirectory ("C:\\");
			// D04 pads the frame number, so frame 7 becomes shot 0007.png.
			string name = string.Format("{0}/shot {1:D04}.png", folder, Time.frameCount);
			Application.CaptureScreenshot(name, multiplier);
			rec_started = true;
		}
		else if(rec_started){
			Time.captureFramerate = old_framerate;
			Directory.SetCurrentDirectory( currentDir );
			uiCam.enabled = true;
			rec_started = false;
		}
	}

	IEnumerator EnableUIRoot(){
		yield return new WaitForSeconds(reactivateDelay);
		uiCam.enabled = true;
	}

	void OnApplicationQuit()
	{
		Directory.SetCurrentDirectory( currentDir );
	}

}
