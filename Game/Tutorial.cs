/*
 * Runs scripted tutorials as one persistent MonoBehaviour, driven by step records from
 * Content.Tutorial keyed by numeric step id, each naming a public method of this class and a
 * parameter string. Update loads the step for stepId, DoAction parses its parameters and invokes
 * the named method by reflection, and once isFinished is true Update moves to stepId + 1 or to
 * gotoStepId. Waiting actions clear isFinished and set it again from coroutines, input or
 * Messenger callbacks. A step id with no record ends the tutorial. Completed tutorial ids live in
 * a local list that Save copies into PlayerProfile.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Common;
using Lanes;
using InGame;
using InGame.Utils;
using GameObject = UnityEngine.GameObject;


/// <summary>
/// Actions are found by exact public method name, so renaming a public method here breaks every
/// content step that uses the old name.
/// </summary>
public class Tutorial : MonoBehaviour
{
	
	/// <summary>
	/// Set by the first instance to wake; any later instance destroys its own GameObject, so only
	/// one Tutorial stays alive across scene loads.
	/// </summary>
	public static Tutorial Instance { get; private set; }
	/// <summary>
	/// Becomes true on GAME_ON_ERROR just before this object destroys itself, and returns to false
	/// only when a new instance takes over in Awake.
	/// </summary>
	public static bool ErrorDuringTutorial { get; private set; }

	// Availability to start a tutorial in the content (tutorial start condition metric)
	public static string DefaultEnabledState
	{
		get { return bool.TrueString; } // for now, all tutorials are enabled by DEFAULT
	}
	
	/// <summary>
	/// Only string.Empty is compared, so a null tutorialId counts as running here, while Update
	/// uses IsNullOrEmpty.
	/// </summary>
	public static bool Running { get { return Instance != null && Instance.enabled && Instance.tutorialId != string.Empty; } }
	
	/// <summary>
	/// Setting this while stepId is 0 makes Update look up the tutorial's first step in content and
	/// start it.
	/// </summary>
	public string tutorialId;
	/// <summary>
	/// Current key into tutorialData as an integer; plain advancing adds one, so a tutorial's steps
	/// need consecutive numeric ids.
	/// </summary>
	public int stepId;
	
	/// <summary>
	/// Step to jump to once the current step finishes; 0 means the next sequential step.
	/// EndTutorial sets -1, so Update then loads "-1", and with no such key LoadStep ends the
	/// tutorial.
	/// </summary>
	private int gotoStepId;
	
	/// <summary>
	/// True once LoadStep has found a step record and invoked its action.
	/// </summary>
	private bool isLoaded;
	/// <summary>
	/// Set true by DoAction before the action runs; waiting actions set it false and their
	/// callbacks set it back, which lets Update advance.
	/// </summary>
	private bool isFinished;
	
	/// <summary>
	/// Tutorial saved by ResetCurrent(true); EndTutorial marks it completed and clears this.
	/// </summary>
	private string restoreTutorialId;
	/// <summary>
	/// In-memory completed tutorial ids, copied from the profile and written back by Save.
	/// </summary>
	private List<string> completed;
	
	/// <summary>
	/// Every step record from content, keyed by the step id string.
	/// </summary>
	private Dictionary<string, TutorialStep> tutorialData;
	/// <summary>
	/// Maps each tutorial id that is not completed to the first step met for it while enumerating
	/// tutorialData; GoTo uses it to turn a tutorial id into a step id.
	/// </summary>
	private Dictionary<string, TutorialStep> tutorialStart;
	
	public bool bDebug;
	[ReadOnly]
	public string debugAction;
	[ReadOnly]
	public string debugParams;

	/// <summary>
	/// True only for the instance that became Instance, so OnDestroy removes only listeners that
	/// this instance added.
	/// </summary>
	private bool initialized;
	private bool listeningContentLoaded;
	private string lastTrackedStep;
	private TutorialStep curStep;
	/// <summary>
	/// Parsed from curStep.param by DoAction; every action reads its arguments from this list.
	/// </summary>
	private List<string> parameters;
	/// <summary>
	/// Button whose tap finishes the current WaitTap step; null stands for a tap anywhere on
	/// screen.
	/// </summary>
	private TutorialButton curButtonTap;
	/// <summary>
	/// Event of the pending WaitEvent listener; NONE means nothing to remove in CancelWaitEvent.
	/// </summary>
	private MessengerEventsEnum eventType;
	/// <summary>
	/// Parameters of the last event that finished a WaitEvent step, compared by EventIf.
	/// </summary>
	private Parameters lastEventParams;

	// State
	private string currentUserId = string.Empty;

	/// <summary>
	/// Objects the tutorial has deactivated, keyed by name; FindObjectByName checks here first
	/// because GameObject.Find does not return inactive objects.
	/// </summary>
	private Dictionary<string, GameObject> hiddenObjects = new Dictionary<string, GameObject>();
	/// <summary>
	/// Listeners from AddListener; ResetCurrent and EndTutorial stop and clear them all.
	/// </summary>
	private List<TutorialListener> listeners = new List<TutorialListener>();

	public Tutorial()
	{
	}
	
	/// <summary>
	/// Sets up the singleton and waits for content; the step machine does nothing until
	/// CONTENT_LOADED arrives.
	/// </summary>
	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			ErrorDuringTutorial = false;
			// Keeps the tutorial and its state alive through scene changes, which LoadScene steps
			// rely on.
			DontDestroyOnLoad(gameObject);
			initialized = true;
			listeningContentLoaded = true;
			Messenger.AddListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
			Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnConnectionError);
		}
		else
		{
			// The duplicate never sets initialized, so its OnDestroy removes no listeners
			// belonging to the surviving instance.
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Clears Instance only if it points here, then unregisters whichever Messenger listeners are
	/// still attached.
	/// </summary>
	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
		if (initialized)
		{
			if (listeningContentLoaded)
			{
				Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
				listeningContentLoaded = false;
			}
			Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnConnectionError);
		}
	}

	/// <summary>
	/// Any game error stops the tutorial by destroying the object; OnDestroy then clears Instance,
	/// so Running turns false.
	/// </summary>
	void OnConnectionError(string message)
	{
		ErrorDuringTutorial = true;
		Destroy(gameObject);
	}
	
	void OnContentLoaded()
	{
		// One-shot handler: it unregisters itself first, so later CONTENT_LOADED broadcasts do not
		// reinitialize the tutorial.
		Messenger.RemoveListener(MessengerEventsEnum.CONTENT_LOADED, OnContentLoaded);
		listeningContentLoaded = false;
		InitializeWithContent();
	}
	
	void LoadTutorialData()
	{
		tutorialData = Content.Tutorial;
	}
	
	/// <summary>
	/// An empty dictionary counts as not loaded, the same as null.
	/// </summary>
	bool TutorialDataLoaded
	{
		get { return tutorialData != null && tutorialData.Count > 0; }
	}
	
	/// <summary>
	/// With no step data the component disables itself, so Update never runs; otherwise the profile
	/// is loaded in a coroutine.
	/// </summary>
	void InitializeWithContent()
	{
		isLoaded = false;
		isFinished = false;
		LoadTutorialData();
		if (!TutorialDataLoaded)
		{
			Debug.LogError("Tutorial.Start : TUTORIAL not initialized. tutorialData = " + tutorialData);
			enabled = false;
			return;
		}
		StartCoroutine(LoadFromProfile());
	}
	
	/// <summary>
	/// Polls once per frame until the profile has data, then builds completed and tutorialStart
	/// from it.
	/// </summary>
	IEnumerator LoadFromProfile()
	{
		while (PlayerProfile.Instance.data == null)
		{
			yield return null;
		}
		RefreshFromProfile();
	}
	
	/// <summary>
	/// Rebuilds completed and tutorialStart only when the profile's user id differs from the one
	/// loaded last time.
	/// </summary>
	public void RefreshFromProfile()
	{
		if (!TutorialDataLoaded) 
		{
			LoadTutorialData();
		}
		if (PlayerProfile.Instance == null || !TutorialDataLoaded)
		{
			Debug.LogError(string.Format("Tutorial.RefreshFromProfile: PlayerProfile.Instance = {0} || tutorialData = {1}", PlayerProfile.Instance, tutorialData));
			return;
		}
		var profileData = PlayerProfile.Instance;

		if (profileData != null)
		{
			// Same user: nothing is reloaded. If the profile lists fewer completed tutorials than
			// local memory, local wins, e.g. 2 on the profile and 3 locally makes Save overwrite
			// the profile with the 3.
			if (!string.IsNullOrEmpty(currentUserId) && currentUserId == profileData.data.pub.id) 
			{
				if (profileData.data.completed_tutorials.Count < completed.Count) 
				{
					// In case we fall into here, there's a problem in the sync logic
					// normally, it's guaranteed that local data is always farther then server data
					Save();
				}
				return;
			} 
			else 
			{
				currentUserId = profileData.data.pub.id;
			}
		}

		if (profileData != null && profileData.data.completed_tutorials != null)
		{
			// A copy, so local additions reach the profile only through Save.
			completed = new List<string>(profileData.data.completed_tutorials);
		}
		else
		{
			completed = new List<string>();
		}
		tutorialStart = new Dictionary<string, TutorialStep>();
		// The first record met for each tutorial id becomes its start step; completed tutorials
		// are left out, so GoTo cannot jump into them.
		foreach (var kvp in tutorialData)
		{
			if (!string.IsNullOrEmpty(kvp.Value.tutorial_id) && !completed.Contains(kvp.Value.tutorial_id) && !tutorialStart.ContainsKey(kvp.Value.tutorial_id))
			{
				tutorialStart[kvp.Value.tutorial_id] = kvp.Value;
			}
		}
	}
	
	/// <summary>
	/// Step state machine, run once per frame while enabled.
	/// </summary>
	void Update()
	{
		if (tutorialData == null) 
		{
			return; // content not loaded
		}
		
		if (isLoaded)
		{
			// Finished step: advance. With stepId 12 and gotoStepId 0 the next load is "12" + 1 =
			// "13"; with gotoStepId 40 it is "40".
			if (isFinished && tutorialId != string.Empty)
			{
					
				if (gotoStepId == 0)
				{
					stepId++;
				}
				else
				{
					stepId = gotoStepId;
				}
				LoadStep(stepId.ToString());
			}
		}
		else if (!string.IsNullOrEmpty(tutorialId))
		{
			// First run of a tutorial: take the id of the first record whose tutorial_id matches;
			// int.Parse throws if that id is not an integer.
			if (stepId == 0)
			{
				foreach (var kvp in tutorialData)
				{
					if (kvp.Value.tutorial_id == tutorialId)
					{
						stepId = int.Parse(kvp.Value.id);
						break;
					}
				}
			}
			LoadStep(stepId.ToString());
		}
		else
		{
			// No tutorial set: reset and switch off; ResetCurrent re-enables the component.
			stepId = 0;
			enabled = false;
		}
		
		// If the step just loaded finished at once, Update calls itself so a chain of instant
		// steps runs in one frame, stopping at a waiting step or at a missing step id, which
		// clears isLoaded.
		if (isFinished && isLoaded)
		{
			Update();
		}

		if (curStep!=null)
		{
			if (bDebug)
			{
				// Traces the current step every frame while bDebug is on.
				Debug.Log(string.Format("tuto step {0} {1}: {2}", stepId, curStep.action, curStep.param));
			}
			// Mirrors the current step into the read-only inspector fields.
			debugAction = curStep.action;
			debugParams = curStep.param;
		}
	}
	
	private bool CheckTutorialStart(TutorialStep step)
	{
		return true;
	}
	
	/// <summary>
	/// Loads completed lazily from the profile; with no profile data it logs and returns true, so
	/// callers treat the tutorial as done.
	/// </summary>
	public bool IsTutorialCompleted(string tutorialId)
	{
		if (this.completed == null) 
		{
			var profile = PlayerProfile.Instance;
			if (profile != null && profile.data != null)
			{
				this.completed = new List<string>(profile.data.completed_tutorials);
			}
		}
		if (this.completed != null)
		{
			return completed.Contains(tutorialId);
		}
		Debug.LogError(string.Format("IsTutorialCompleted: Something went wrong. Profile: '{0}' profile.data: '{1}'", 
		                             PlayerProfile.Instance, PlayerProfile.Instance != null && PlayerProfile.Instance.data != null? "has value" : "no value"));
		return true;
	}

	/// <summary>
	/// Adding saves only when the id is new; passing false resets that tutorial instead. completed
	/// must already be loaded, since it is not created here.
	/// </summary>
	public void SetTutorialCompleted(string tutorialId, bool isCompleted)
	{
		if (string.IsNullOrEmpty(tutorialId))
		{
			return;
		}
		if (isCompleted)
		{
			if (!this.completed.Contains(tutorialId)) 
			{
				this.completed.Add(tutorialId);
				Save();
			}
		}
		else
		{
			ResetTutorial(tutorialId);
		}
	}

	/// <summary>
	/// Search in PlayerProfile the tutorials that were completed and, remove from the database
	/// the list of completed tutorials. After that, this tutorial will be seen has not completed in any
	/// further check.
	/// </summary>
	/// <param name="tutorialId">Tutorial identifier. If empty, all tutorials will be reseted.</param>
	public void ResetTutorial(string tutorialId = "")
	{
		
		// Created on demand so a reset works even before the profile was read.
		if ( this.completed == null )
		{
			this.completed = new List<string>();
		}

		if ( string.IsNullOrEmpty(tutorialId) )
		{
			// An empty id clears the whole completed list.
			this.completed.Clear();
		}
		else if (completed.Contains(tutorialId)) 
		{
			this.completed.Remove(tutorialId);
		}
		
		// Resets the database
		Save();
	}
	
	/// <summary>
	/// Stops the current tutorial without remembering it for EndTutorial.
	/// </summary>
	public void Reset()
	{
		ResetCurrent(false);
	}
	
	/// <summary>
	/// Stops the running tutorial: the next Update, if tutorialId is still empty, disables the
	/// component; setting tutorialId before then starts that tutorial at its first step.
	/// </summary>
	public void ResetCurrent(bool restore)
	{
		if (restore)
		{
			restoreTutorialId = tutorialId;
		}
		else
		{
			restoreTutorialId = string.Empty;
		}
		stepId = 0;
		enabled = true;
		isFinished = true;
		tutorialId = string.Empty;
		gotoStepId = 0;
		isLoaded = false;
		// Stops every listener before the list is cleared, so no handler stays registered on
		// Messenger.
		foreach (var listener in listeners)
		{
			listener.StopListening();
		}
		listeners.Clear();
		CancelWaitEvent();
		// Ends all running waits, tweens and delayed reveals started by steps.
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Replaces the profile's completed list with a copy of the local one and saves; does nothing
	/// without profile data.
	/// </summary>
	void Save()
	{
		var profile = PlayerProfile.Instance;
		
		if (profile != null && profile.data != null)
		{
			profile.data.completed_tutorials = new List<string>(completed);
			profile.Save();
		}
	}
	
	/// <summary>
	/// Clears both flags first so a step that is not found leaves isLoaded false and the recursion
	/// in Update stops.
	/// </summary>
	void LoadStep(string loadStepId)
	{
		isLoaded = false;
		isFinished = false;
		if (tutorialData.ContainsKey(loadStepId))
		{
			TutorialStep step = tutorialData[loadStepId];
			isLoaded = true;
			curStep = step;
			DoAction();
		}
		else
		{
			// Running past the last step marks the tutorial completed in memory only; the profile
			// gets it on the next Save.
			if (!string.IsNullOrEmpty(tutorialId)) 
			{
				tutorialStart.Remove(tutorialId);
				completed.Add(tutorialId);
			}
			tutorialId = string.Empty;
			stepId = 0;
			enabled = false;
		}
	}
	
	/// <summary>
	/// Starting with isFinished true makes any action that returns without clearing it an instant
	/// step, and resetting gotoStepId stops a jump from the previous step from leaking forward.
	/// </summary>
	void DoAction()
	{
		isFinished = true;
		gotoStepId = 0;
		
		// An empty action is an instant no-op step.
		if (curStep.action == string.Empty)
		{
			return;
		}
		
		parameters = Parameter.Split(curStep.param);
		try
		{
			var type = GetType();
			// GetMethod with only a name searches public members, so private coroutine overloads
			// such as LoadScene(string) are not candidates; an unknown name is skipped and the
			// step counts as done.
			var method  = type.GetMethod(curStep.action);
			if (method != null) 
			{
				method.Invoke(this, null);
			}
		} 
		catch (System.Exception e)
		{
			LogError(string.Format("Invoking method: {0}\n {1}", e.Message, e.StackTrace));
			// Invoke wraps action errors in TargetInvocationException; the message is logged with
			// step context and the exception is rethrown out of Update.
			throw;
		}
	}
	
	/// <summary>
	/// Prefixes messages with the step, e.g. step 12 running Wait gives "TUTORIAL: [12]
	/// Wait(&lt;raw param&gt;):" followed by the text on a new line.
	/// </summary>
	public string LogStr(string text)
	{
		return string.Format("TUTORIAL: [{0}] {1}({3}):\n{2}", stepId, curStep.action, text, curStep.param);
	}
	
	public void LogError(string text)
	{
		Debug.LogError(LogStr(text));
	}
	
	public void LogWarning(string text)
	{
		Debug.LogWarning(LogStr(text));
	}
	
	public void Log(string text)
	{
		Debug.Log(LogStr(text));
	}

	/// <summary>
	/// Leaves isFinished true from DoAction, so Update loads step "-1" next; a tutorial remembered
	/// by ResetCurrent(true) is marked completed first.
	/// </summary>
	public void EndTutorial()
	{
		gotoStepId = -1;
		if (!string.IsNullOrEmpty(restoreTutorialId))
		{
			SetTutorialCompleted(restoreTutorialId, true);
			restoreTutorialId = string.Empty;
		}
		RemoveAllListeners();
		Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_ENDED);
	}
	
	/// <summary>
	/// An empty tutorial_id is ignored by SetTutorialCompleted, but the TUTORIAL_COMPLETED
	/// broadcast still goes out with it.
	/// </summary>
	public void CompleteTutorial()
	{
		string tutorId = Parameter.ParseString(parameters, "tutorial_id", string.Empty);
		SetTutorialCompleted(tutorId, true);
		Messenger<string>.Broadcast(MessengerEventsEnum.TUTORIAL_COMPLETED, tutorId);
	}
	
	/// <summary>
	/// Gate step: it finishes only if the named tutorial is already completed; the check runs once,
	/// when the step loads.
	/// </summary>
	public void TutorialCompleted()
	{
		isFinished = false;
		string tutorId = Parameter.ParseString(parameters, "tutorial_id", string.Empty);
		if (tutorId != string.Empty)
		{
			isFinished = IsTutorialCompleted(tutorId);
		}
	}
	
	/// <summary>
	/// Pauses for "time" seconds, 0.04 by default, through UnityUtils.WaitForRealSeconds.
	/// </summary>
	public void Wait()
	{
		float time = Parameter.ParseFloat(parameters, "time", 0.04f);
		isFinished = false;
		StartCoroutine(WaitSecs(time));
	}

	private IEnumerator WaitSecs(float time)
	{
		yield return new UnityUtils.WaitForRealSeconds(time);
		isFinished = true;
	}
	
	/// <summary>
	/// Changes Time.timeScale to "value" over "tweenDuration"; negative durations become 0, which
	/// skips the loop and sets the value at once.
	/// </summary>
	public void SetTimeScale()// set the timescale
	{
		float value = Parameter.ParseFloat(parameters, "value", 1f);
		float tweenDuration = Parameter.ParseFloat(parameters, "tweenDuration", 0f);
		if (tweenDuration < 0f)
		{
			tweenDuration = 0f;
		}
		isFinished = false;
		StartCoroutine(TweenTimeScale(value, tweenDuration));
	}
	
	/// <summary>
	/// Steps with RealTime.deltaTime, since the scale it changes would distort scaled time. From 1
	/// to 0 over 0.5 s, at t = 0.25 the scale is 0.5; PAUSED or RESUMED is broadcast only when the
	/// scale crosses zero.
	/// </summary>
	private IEnumerator TweenTimeScale(float value, float tweenDuration)
	{
		float initial = Time.timeScale;
		for (float t = 0f; t < tweenDuration; t += RealTime.deltaTime)
		{
			float d = t / tweenDuration;
			float newValue = Mathf.Lerp(initial, value, d);
			if (Time.timeScale != 0f && newValue == 0f)
			{
				Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_TIME_PAUSED);
			}
			if (Time.timeScale == 0f && newValue != 0f)
			{
				Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_TIME_RESUMED);
			}
			Time.timeScale = newValue;
			yield return null;
		}
		if (Time.timeScale != 0f && value == 0f)
		{
			Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_TIME_PAUSED);
		}
		if (Time.timeScale == 0f && value != 0f)
		{
			Messenger.Broadcast(MessengerEventsEnum.TUTORIAL_TIME_RESUMED);
		}
		Time.timeScale = value;
		isFinished = true;
	}
	
	/// <summary>
	/// Resolves a dotted path to a live simulation value: "red" or "blue" plus a unit name, or a
	/// numeric object id, followed by field or property names walked in order.
	/// </summary>
	object GetSimulationValue(string[] path)
	{
		GameManager gameManager = GameManager.Instance;
		Simulation simulation = gameManager.GetSimulation();
		if (path.Length > 0)
		{
			int start;
			object currentObj;
			string firstPath = path[0].ToLowerInvariant();
			bool isRed = firstPath == "red";
			bool isBlue = firstPath == "blue";
			if (isRed || isBlue)
			{
				// "red" picks GetPlayerTeam and "blue" picks GetEnemyTeam.
				PlayerTeam team = isRed? gameManager.GetPlayerTeam() : gameManager.GetEnemyTeam();
				if (path.Length > 1)
				{
					var name = path[1];
					// -1000 marks a name that is not a UnitType member; such names are matched
					// against Stats.name instead.
					var unitType = TextUtils.ParseEnum<UnitType>(name, true, -1000);
					if (unitType == -1000)
					{
						currentObj = simulation.GetObjects().FirstOrDefault(o => o.team == team && o.Stats.name == name);
					}
					else
					{
						currentObj = simulation.GetObjects().FirstOrDefault(o => o.team == team && (int)o.unitType == unitType);
					}
					start = 2;
				}
				else
				{
					return null;
				}
			}
			else
			{
				int instanceId;
				if (!int.TryParse(path[0], out instanceId))
				{
					return null;
				}
				currentObj = simulation.GetObjectById(instanceId);
				start = 1;
			}
			for (int i = start; i < path.Length; i++)
			{
				var field = path[i];
				// A null anywhere in the walk ends it with null, which the query shows as "null".
				if (currentObj == null)
				{
					return currentObj;
				}
				var objType = currentObj.GetType();
				// Fields are tried before properties, private members included; a name that is
				// neither gives null.
				var fieldInfo = objType.GetField(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (fieldInfo == null)
				{
					var propInfo = objType.GetProperty(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					if (propInfo != null)
					{
						currentObj = propInfo.GetValue(currentObj, null);
					}
					else
					{
						return null;
					}
				}
				else
				{
					currentObj = fieldInfo.GetValue(currentObj);
				}
			}
			return currentObj;
		}
		return null;
	}
	
	/// <summary>
	/// Defaults are query "1" and value true, which finishes on the first check because 1 is
	/// nonzero.
	/// </summary>
	public void WaitQuerySimulation()
	{
		isFinished = false;
		StartCoroutine(WaitQuerySimulation(
			Parameter.ParseString(parameters, "query", "1"),
			Parameter.ParseBool(parameters, "value", true)));
	}

	private IEnumerator WaitQuerySimulation(string query, bool value)
	{
		do 
		{
			// Each non-greedy "{...}" is replaced by its resolved value, its inside split on dots;
			// e.g. "{5.count} > 0" could become "3 > 0".
			var substituted = Regex.Replace(query, @"\{.*?\}", delegate(Match m) {
				var val = GetSimulationValue(m.Value.Substring(1, m.Value.Length - 2).Split('.'));
				return val != null? val.ToString() : "null";
			});
			if (bDebug)
			{
				Debug.Log("WaitQuerySimulation: " + substituted);
			}
			// The step ends when the expression's truth, nonzero meaning true, equals "value";
			// otherwise it is rechecked next frame.
			isFinished = (value == (MathEvaluator.Evaluate(substituted, true) != 0d));
			if (!isFinished)
			{
				yield return null;
			}
		} while(!isFinished);
	}
	
	/// <summary>
	/// Starts an asynchronous load of "target" and finishes once that scene reports loaded.
	/// </summary>
	public void LoadScene()
	{
		string target = Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(LoadScene(target));
	}
	
	/// <summary>
	/// There is no yield here, so this runs as an ordinary method when called: the load starts at
	/// once and StartCoroutine runs the returned DoWaitSceneLoaded enumerator.
	/// </summary>
	IEnumerator LoadScene(string sceneName)
	{
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		return DoWaitSceneLoaded(sceneName);
	}

	public void WaitSceneLoaded()
	{
		string target = Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(DoWaitSceneLoaded(target));
	}
	
	/// <summary>
	/// The first part runs inside StartCoroutine, so isFinished is already false when the action
	/// returns to DoAction.
	/// </summary>
	IEnumerator DoWaitSceneLoaded(string sceneName)
	{
		isFinished = false;
		while (!IsSceneLoaded(sceneName))
		{
			yield return null;
		}
		isFinished = true;
	}

	/// <summary>
	/// Matches by scene name across all currently open scenes and requires isLoaded.
	/// </summary>
	bool IsSceneLoaded(string sceneName)
	{
		for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
		{
			var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
			if (scene.name == sceneName && scene.isLoaded)
			{
				return true;
			}
		}
		return false;
	}

	public void LoadPrefab()
	{
		string target = Parameter.ParseString(parameters, "target", string.Empty);
		StartCoroutine(LoadPrefab(target));
	}

	/// <summary>
	/// Waits one frame, instantiates the prefab, then parents it keeping local coordinates and
	/// moves it to targetPos in world space. The step finishes even if the prefab is missing.
	/// </summary>
	IEnumerator LoadPrefab(string prefabName)
	{
		isFinished = false;
		yield return null;
		var result = LoadPrefabInstance(prefabName);
		if (result != null)
		{
			var parent = FindObjectByParamName("parent");
			if (parent != null)
			{
				result.transform.SetParent(parent.transform, false);
			}
			var targetPos = FindObjectByParamName("targetPos");
			if (targetPos != null)
			{
				result.transform.position = targetPos.transform.position;
			}
			float delay = Parameter.ParseFloat(parameters, "delay", 0f);
			// With a delay the object is hidden and registered in hiddenObjects, so later steps
			// can still find it by name while it waits.
			if (delay > 0f)
			{
				var objName = result.name;
				result.SetActive(false);
				hiddenObjects.Add(result.name, result);
				yield return new UnityUtils.WaitForRealSeconds(delay);
				// If Show or Destroy removed it from hiddenObjects during the delay, it is not
				// reactivated here.
				if (hiddenObjects.ContainsKey(objName))
				{
					hiddenObjects.Remove(objName);
					result.SetActive(true);
				}
			}
		}
		isFinished = true;
	}
	
	/// <summary>
	/// Loads from Resources under "Tutorial/" and names the instance after the prefab, dropping the
	/// "(Clone)" suffix so later steps can find it by that name.
	/// </summary>
	GameObject LoadPrefabInstance(string prefabName)
	{
		var prefab = Resources.Load("Tutorial/" + prefabName) as GameObject;
		if (prefab != null) 
		{
			var result = Instantiate(prefab);
			result.SetActive(true);
			result.name = prefabName;
			return result;
		}
		LogWarning("NOT FOUND prefab='" + prefabName + "'");
		return null;
	}
	
	/// <summary>
	/// Destroys "target" after "delay" seconds, optionally fading its alpha to 0 over the same
	/// time. Renaming it first keeps later lookups by the old name from finding the doomed object.
	/// </summary>
	public void Destroy()
	{
		var target = FindObjectByParamName("target");
		if (target != null)
		{
			float delay = Parameter.ParseFloat(parameters, "delay", 0f);
			if (hiddenObjects.ContainsValue(target))
			{
				hiddenObjects.Remove(target.name);
			}
			target.name += " (Destroy)";
			bool tween = Parameter.ParseBool(parameters, "tween", false);
			if (tween)
			{
				TweenAlpha.Begin(target, delay, 0f);
			}
			Destroy(target, delay);
		}
	}
	
	/// <summary>
	/// Deactivates the target and remembers it by name so Show or later lookups can still reach it.
	/// </summary>
	public void Hide()
	{
		var target = FindObjectByParamName("target");
		if (target != null)
		{
			target.SetActive(false);
			if (!hiddenObjects.ContainsKey(target.name))
			{
				hiddenObjects.Add(target.name, target);
			}
		}
	}

	/// <summary>
	/// Sizes the target's BoxCollider to the parent UIPanel's area: the center is the four local
	/// corners combined with a + b and divided by 4, the size comes from corner 2 minus corner 0.
	/// </summary>
	public void ExpandCollider()
	{
		GameObject target = FindObjectByParamName("target");
		GameObject parent = FindObjectByParamName("parent");
		if (target && parent)
		{
			BoxCollider collider = target.GetComponent<BoxCollider>();
			UIPanel panel = parent.GetComponent<UIPanel>();
			if (collider && panel)
			{
				Vector3[] v = panel.localCorners;
				collider.center = v.Reduce( (a,b)=>(a+b) )/4f;
				collider.size = ((v[2]-v[0]).Abs());
			}
			else
			{
				if (!collider)
				{
					LogError("BoxCollider not found in target.");
				}
				if (!panel)
				{
					LogError("UIPanel not found in parent.");
				}
			}
		}
		else
		{
			if (!target)
			{
				LogError("target not found.");
			}
			if (!parent)
			{
				LogError("parent not found.");
			}
		}
	}
	
	/// <summary>
	/// Reactivates the target. With a positive tweenDuration it fades from 0 to "alpha", which
	/// defaults to the current panel or widget alpha, e.g. 0.8 is set to 0 and then tweened back to
	/// 0.8.
	/// </summary>
	public void Show()
	{
		var target = FindObjectByParamName("target");
		if (target != null)
		{
			target.SetActive(true);
			if (hiddenObjects.ContainsKey(target.name))
			{
				hiddenObjects.Remove(target.name);
			}
			float tween = Parameter.ParseFloat(parameters, "tweenDuration", -1f);
			if (tween > 0f)
			{
				UIRect rect = target.GetComponent<UIPanel>();
				if (!rect)
				{
					rect = target.GetComponent<UIWidget>();
				}
				float alpha = Parameter.ParseFloat(parameters, "alpha", !rect? 1f : rect.alpha);
				if (rect != null)
				{
					rect.alpha = 0f;
				}
				TweenAlpha.Begin(target, tween, alpha);
			}
		}
	}

	// display the current step's text 
	public void ShowText()
	{
		GameObject target = FindObjectByParamName("label");
		if (target)
		{
			UILabel label = target.GetComponent<UILabel> ();
			if (label)
			{
				TypewriterEffect typing = target.GetComponent<TypewriterEffect>();
				if (typing != null)
				{
					typing.Finish();
					label.text = curStep.text.Localize();
					typing.ResetToBeginning();
				}
				else
				{
					label.text = curStep.text.Localize();
				}
			}
		}
	}
	
	/// <summary>
	/// With a positive tweenDuration it tweens from "from", by default the current alpha, to
	/// "alpha". Otherwise it sets alpha directly and removes any TweenAlpha that would overwrite
	/// the value.
	/// </summary>
	public void SetAlpha()
	{
		var target = FindObjectByParamName("target");
		float alpha = Parameter.ParseFloat(parameters, "alpha", 0f);
		if (target != null)
		{
			float tween = Parameter.ParseFloat(parameters, "tweenDuration", -1f);
			if (tween > 0f)
			{	
				UIRect rect = target.GetComponent<UIPanel>();
				if (!rect)
				{
					rect = target.GetComponent<UIWidget>();
				}
				float from = Parameter.ParseFloat(parameters, "from", !rect? 0f : rect.alpha);
				if (rect != null)
				{
					rect.alpha = from;
				}
				TweenAlpha.Begin(target, tween, alpha);
			}
			else
			{
				var sprite = target.GetComponent<UISprite>();
				if (sprite != null)
				{
					sprite.alpha = alpha;
				}
				var widget = target.GetComponent<UIWidget>();
				if (widget != null)
				{
					widget.alpha = alpha;
				}
				var panel = target.GetComponent<UIPanel>();
				if (panel != null)
				{
					panel.alpha = alpha;
				}
				var tweenAlpha = target.GetComponent<TweenAlpha>();
				if (tweenAlpha != null)
				{
					Destroy(tweenAlpha);
				}
			}
		}
	}

	/// <summary>
	/// Adds LockObjectInput if missing and sets its Locked flag, true by default.
	/// </summary>
	public void LockSingleObject()
	{
		var target = FindObjectByParamName("target");
		if (target)
		{
			bool locked = Parameter.ParseBool(parameters, "lock", true);
			target.AddMissingComponent<LockObjectInput>().Locked = locked;
		}
	}
	
	/// <summary>
	/// A single found "target" is locked. Otherwise a ";" list is tried, then "none" locks
	/// everything, and any other case passes null.
	/// </summary>
	public void LockInput()
	{
		GameObject target = FindObjectByParamName("target");
		if (target)
		{
			lockInput(target);
		}
		else
		{
			// A list such as "a;b" is not found as one name, which logs a warning before the split
			// lookup runs.
			GameObject[] multipleTargets = FindObjectsByParamName("target");
			if (multipleTargets != null && multipleTargets.Length > 0)
			{
				foreach (var t in multipleTargets)
				{
					if (t)
					{
						lockInput(t);
					}
				}
			}
			else if (Parameter.ParseString(parameters, "target", string.Empty) == "none")
			{
				lockInput(null, true);
			}
			else
			{
				lockInput(null);
			}
		}
	}

	/// <summary>
	/// Configures TutorialMoveTo on the target. More than one targetPos adds waypoints; a single
	/// one becomes the new end and the previous end becomes the start.
	/// </summary>
	public void MoveTo()
	{
		GameObject target = FindObjectByParamName("target");
		if (target)
		{
			target.AddMissingComponent<TutorialMoveTo>();
			TutorialMoveTo tutorialMoveTo = target.GetComponent<TutorialMoveTo>();
			GameObject[] multipleTargets = FindObjectsByParamName("targetPos");
			if (multipleTargets != null && multipleTargets.Length > 1)
			{
				foreach (var current in multipleTargets)
				{
					var t = current;
					// Positions without a UIWidget are world objects and are replaced by the
					// world-to-UI proxy.
					if (t.GetComponent<UIWidget>() == null)
					{
						t = FindWorldToUIObject(t);
					}
					tutorialMoveTo.AddTarget(t.transform);
				}
			}
			else
			{
				GameObject targetPos = FindObjectByParamName("targetPos");
				if (targetPos)
				{
					if (targetPos.GetComponent<UIWidget>() == null)
					{
						targetPos = FindWorldToUIObject(targetPos);
					}
					if (tutorialMoveTo.targetTransform)
					{
						tutorialMoveTo.startTransform = tutorialMoveTo.targetTransform;
					}
					tutorialMoveTo.targetTransform = targetPos.transform;
				}
			}
			tutorialMoveTo.time = Parameter.ParseFloat(parameters, "time", 0f);
			tutorialMoveTo.loop = Parameter.ParseBool(parameters, "loop", false);
			tutorialMoveTo.startDelay = Parameter.ParseFloat(parameters, "delay", 0f);
			tutorialMoveTo.endDelay = Parameter.ParseFloat(parameters, "endTime", 0f);
		}
	}

	/// <summary>
	/// Starts DoHighlight for the target. Without a prefab name the step finishes at once, and a
	/// non-UI target is replaced by the world-to-UI proxy first.
	/// </summary>
	public void Highlight()
	{
		var target = FindObjectByParamName("target");
		if (!target)
		{
			return;
		}

		if (target.GetComponent<UIWidget>() == null)
		{
			target = FindWorldToUIObject(target);
		}
		string prefab = Parameter.ParseString(parameters, "prefab", string.Empty);
		if (target && prefab != string.Empty)
		{
			isFinished = false;
	
			StartCoroutine(DoHighlight(target, prefab));
		}
	}
	
	public void DarkenHighlight()
	{
		var prefab = Parameter.ParseString(parameters, "prefab", "darken_highlight");
		var mask = Parameter.ParseString(parameters, "mask", string.Empty);
		var result = LoadPrefabInstance(prefab);
		if (result)
		{
			var root = (UIRoot)GameObject.FindObjectOfType(typeof(UIRoot));
			result.transform.SetParent(root.transform, true);
			result.transform.position = Vector3.zero;
			result.transform.localScale = Vector3.one;
			UIPanel panel = result.GetComponent<UIPanel>();
			if (panel)
			{
				var clipTexture = Resources.Load<Texture2D>("Tutorial/mask/" + mask);
				panel.SetAnchor(root.gameObject, 0, 0, 0, 0);
				if (!clipTexture)
				{
					LogError("Mask " + mask + " not found.");
				}
				else
				{
					panel.clipping = UIDrawCall.Clipping.TextureMask;
					panel.clipTexture = clipTexture;
				}
			}
			else
			{
				LogError("Panel not found in prefab");
			}
		}
		else
		{
			LogError("Prefab " + prefab + "not found.");
		}
	}
	
	/// <summary>
	/// Same delayed reveal as LoadPrefab, placing the instance under the target's parent at the
	/// target's world position.
	/// </summary>
	IEnumerator DoHighlight(GameObject target, string prefabName)
	{
		yield return null;
		
		var result = LoadPrefabInstance(prefabName);
		if (result != null)
		{
			result.transform.SetParent(target.transform.parent, false);
			result.transform.position = target.transform.position;
		}
		float delay = Parameter.ParseFloat(parameters, "delay", 0f);
		if (delay > 0f && result != null)
		{
			var objName = result.name;
			result.SetActive(false);
			hiddenObjects.Add(result.name, result);
			yield return new UnityUtils.WaitForRealSeconds(delay);
			if (hiddenObjects.ContainsKey(objName))
			{
				hiddenObjects.Remove(objName);
				result.SetActive(true);
			}
		}
		isFinished = true;
	}
	
	/// <summary>
	/// Sets the goto before waiting so that, when the tap finishes the step, Update jumps there. A
	/// named target gets a TutorialButton, locked to by default; no target waits for any screen
	/// tap.
	/// </summary>
	public void WaitTap()
	{
		isFinished = false;
		curButtonTap = null;
		string gotoIdTap = Parameter.ParseString(parameters, "goto", string.Empty);
		
		GoTo(gotoIdTap);
		
		var target = FindObjectByParamName("target");

		if (target)
		{
			isFinished = false;
			curButtonTap = target.AddMissingComponent<TutorialButton>(); 
			curButtonTap.enabled = true;
			curButtonTap.tutorial = this;
			bool locked = Parameter.ParseBool(parameters, "lock", true);
			if (locked)
			{
				lockInput(target);
			}
		}
		else
		{
			StartCoroutine(OnWaitTapScreen());
		}

		float timeout = Parameter.ParseFloat(parameters, "timeout", 0f);
		// Both the tap and the timeout end the step; whichever comes first wins.
		if (timeout > 0f)// WaitTap has a timeout limit, when it comes to this time, we move to the next step immediately
		{
			StartCoroutine(OnWaitTimeout(timeout));
		}
	}
	
	/// <summary>
	/// Accepts only the expected button; the screen-tap coroutine passes null, which matches
	/// because curButtonTap stays null in that case.
	/// </summary>
	public void OnWaitTap(TutorialButton button)
	{
		if (curButtonTap == button)
		{
			lockInput(null);
			isFinished = true;
		}
	}

	/// <summary>
	/// Waits for a press and then for its release; if the step changes meanwhile, the coroutine
	/// ends without finishing anything.
	/// </summary>
	IEnumerator OnWaitTapScreen()
	{
		var waitStepId = stepId;
		while (!Input.GetMouseButtonDown(0) && !Input.touches.Any(t => t.phase == TouchPhase.Began) && stepId == waitStepId)
		{
			yield return null;
		}
		while ((Input.GetMouseButton(0) || Input.touchCount > 0) && stepId == waitStepId)
		{
			yield return null;
		}
		if (stepId == waitStepId)
		{
			OnWaitTap(null);
		}
	}
	
	/// <summary>
	/// Uses scaled time, so the timeout stops counting while Time.timeScale is 0. On expiry it
	/// drops the wait and clears gotoStepId, so the tutorial moves to the next sequential step.
	/// </summary>
	IEnumerator OnWaitTimeout(float timeSecs)
	{
		var waitStepId = stepId;
		yield return new WaitForSeconds(timeSecs);
		if (waitStepId == stepId)
		{
			curButtonTap = null;
			CancelWaitEvent();
			gotoStepId = 0;
			isFinished = true;
		}
	}
	
	/// <summary>
	/// One TutorialLockInput on the UIRoot holds the lock; each call replaces its locked object and
	/// LockedAll flag.
	/// </summary>
	void lockInput(GameObject lockedObject, bool lockedAll = false)
	{
		UIRoot root = (UIRoot)GameObject.FindObjectOfType(typeof(UIRoot));
		TutorialLockInput tutorialLockInput = root.gameObject.AddMissingComponent<TutorialLockInput>();
		tutorialLockInput.SetLockedObject(lockedObject);
		tutorialLockInput.LockedAll = lockedAll;
		if (lockedObject != null)
		{
			UIButton button = lockedObject.GetComponent<UIButton>();
			if (button != null)//force the button to show as "Normal" so the player knows he can still click it.
			{
				// Forces the button to show as Normal so the player knows he can still click it.
				button.SetState(UIButtonColor.State.Normal, true);
			}
		}
	}

	/// <summary>
	/// Waits for a Messenger event named by "event"; Enum.Parse throws for an unknown name. Values
	/// below 10000 take a listener without arguments, the rest a Parameters listener.
	/// </summary>
	public void WaitEvent()
	{
		var eventName = Parameter.ParseString(parameters, "event", string.Empty);
		eventType = (MessengerEventsEnum)System.Enum.Parse(typeof(MessengerEventsEnum), eventName);
		isFinished = false;
		if ((int)eventType < 10000) 
		{
			Messenger.AddListener(eventType, OnWaitEvent);
		} 
		else 
		{
			Messenger<Parameters>.AddListener(eventType, OnWaitTutorialEvent);
		}
		string gotoIdEvent = Parameter.ParseString(parameters, "goto", string.Empty);
		GoTo(gotoIdEvent);
		float timeout = Parameter.ParseFloat(parameters, "timeout", 0f);
		if (timeout > 0f)
		{
			StartCoroutine(OnWaitTimeout(timeout));
		}
	}
	
	void OnWaitEvent()
	{
		CancelWaitEvent();
		isFinished = true;
	}
	
	/// <summary>
	/// Setting it also clears eventType, so CancelWaitEvent later does not try to remove the same
	/// listener again.
	/// </summary>
	internal Parameters LastEventParams { get { return lastEventParams; } set { eventType = MessengerEventsEnum.NONE; lastEventParams = value; } }

	/// <summary>
	/// Every step parameter except event, goto and timeout works as a filter compared as strings;
	/// e.g. key=A ignores an event that carries key=B and keeps listening. A lone "event" parameter
	/// matches anything.
	/// </summary>
	void OnWaitTutorialEvent(Parameters eventParams)
	{
		if (parameters.Count > 1)
		{
			var names = Parameter.GetNames(parameters);
			foreach (var name in names)
			{
				if (name == "event" || name == "goto" || name == "timeout") 
				{
					continue;
				}
				var value = Parameter.ParseString(parameters, name, string.Empty);
				if (eventParams.ParseString(name, string.Empty) != value)
				{
					return;
				}
			}
		}
		try
		{
			if (eventType != MessengerEventsEnum.NONE)
			{
				Messenger<Parameters>.RemoveListener(eventType, OnWaitTutorialEvent);
			}
		}
		catch (System.Exception)
		{
			LogError( string.Format("Tutorial: Error removing listener for event '{0}'", eventType));
		}
		LastEventParams = eventParams;
		isFinished = true;
	}
	
	/// <summary>
	/// Removes the listener of the same kind WaitEvent added; eventType is cleared only if removal
	/// succeeds.
	/// </summary>
	private void CancelWaitEvent()
	{
		if (eventType == MessengerEventsEnum.NONE)
		{
			return;
		}
		try
		{
			if ((int)eventType < 10000) 
			{
				Messenger.RemoveListener(eventType, OnWaitEvent);
			}
			else
			{
				Messenger<Parameters>.RemoveListener(eventType, OnWaitTutorialEvent);
			}
			eventType = MessengerEventsEnum.NONE;
		}
		catch (System.Exception)
		{
			LogError( string.Format("Tutorial: Error removing listeners for event '{0}'", eventType));
		}
	}
	
	/// <summary>
	/// Instant step: if every parameter except goto equals the value in the last event's
	/// parameters, the goto is applied, otherwise the tutorial continues in order. It needs
	/// lastEventParams from an earlier WaitEvent.
	/// </summary>
	public void EventIf()
	{
		var names = Parameter.GetNames(parameters);
		foreach (var name in names)
		{
			if (name == "goto")
			{
				continue;
			}
			var value = Parameter.ParseString(parameters, name, string.Empty);
			if (lastEventParams.ParseString(name, string.Empty) != value)
			{
				isFinished = true;
				return;
			}
		}
		string gotoIdIf = Parameter.ParseString(parameters, "goto", string.Empty);
		GoTo(gotoIdIf);
		isFinished = true;
	}
	
	/// <summary>
	/// Instant step that starts a TutorialListener from this step's parameters and keeps it until
	/// ResetCurrent, EndTutorial or RemoveListener.
	/// </summary>
	public void AddListener()
	{
		var listener = new TutorialListener();
		listener.StartListening(parameters);
		listeners.Add(listener);
		isFinished = true;
	}
	
	public void RemoveListener()
	{
		var eventName = Parameter.ParseString(parameters, "event", string.Empty);
		// This local shadows the field, so a pending WaitEvent is unaffected.
		var eventType = (MessengerEventsEnum)System.Enum.Parse(typeof(MessengerEventsEnum), eventName);
		// Iterates backwards so RemoveAt does not skip the following entry.
		for (int i = listeners.Count - 1; i >= 0; i--)
		{
			var listener = listeners[i];
			if (listener.EventType == eventType)
			{
				listener.StopListening();
				listeners.RemoveAt(i);
			}
		}
		isFinished = true;
	}
	
	private void RemoveAllListeners()
	{
		listeners.ForEach(l => { l.StopListening(); });
		listeners.Clear();
	}
	
	/// <summary>
	/// gotoId is a tutorial id, resolved to its first step through tutorialStart, e.g. a start
	/// record with id "40" sets gotoStepId to 40. Unknown or completed ids are ignored; force ends
	/// the step at once.
	/// </summary>
	public void GoTo(string gotoId, bool force = false)
	{
		if (gotoId != string.Empty && tutorialStart.ContainsKey(gotoId))
		{
			gotoStepId = int.Parse(tutorialStart[gotoId].id);
			if (force)
			{
				isFinished = true;
			}
		}
	}
	
	/// <summary>
	/// Instant step sending all step parameters with the named event; Enum.Parse throws for an
	/// unknown name.
	/// </summary>
	public void Broadcast()
	{
		var eventName = Parameter.ParseString(parameters, "event", string.Empty);
		eventType = (MessengerEventsEnum)System.Enum.Parse(typeof(MessengerEventsEnum), eventName);
		var parms = new Parameters(parameters);
		Messenger<Parameters>.Broadcast(eventType, parms);
		isFinished = true;
	}
	
	/// <summary>
	/// A missing object is warned about unless the name is "none", which means no object on
	/// purpose.
	/// </summary>
	GameObject FindObjectByParamName(string paramName)
	{
		string name = Parameter.ParseString(parameters, paramName, string.Empty);
		if (name != string.Empty)
		{
			GameObject result = FindObjectByName(name);
			if (result)
			{
				return result;
			}
			if (name != "none")
			{
				LogWarning("'" + name + "' NOT FOUND");
			}
		}
		return null;
	}
	
	/// <summary>
	/// Spaces are removed before splitting, so "a; b" looks up "a" and "b"; names not found are
	/// skipped. It returns null only when the parameter is empty or missing.
	/// </summary>
	GameObject[] FindObjectsByParamName(string paramName)
	{
		var result = new List<GameObject>();
		string name = Parameter.ParseString(parameters, paramName, string.Empty);
		if (name != string.Empty)
		{
			if (name.Contains(";"))
			{
				string[] names = name.Replace(" ", string.Empty).Split(";"[0]);
				string[] array = names;
				for (int i = 0; i < array.Length; i++)
				{
					string n = array[i];
					GameObject res = FindObjectByName(n);
					if (res)
					{
						result.Add(res);
					}
				}
			}
			else
			{
				GameObject res = FindObjectByName(name);
				if (res)
				{
					result.Add(res);
				}
			}
			return result.ToArray();
		}
		return null;
	}
	
	/// <summary>
	/// Lookup order: objects hidden by the tutorial, then under the step's "parent", then
	/// GameObject.Find, then every open scene including inactive objects.
	/// </summary>
	GameObject FindObjectByName(string objName)
	{
		if (hiddenObjects.ContainsKey(objName))
		{
			return hiddenObjects[objName];
		}
		string parentName = Parameter.FindParameter(parameters, "parent");
		if (parentName != string.Empty)
		{
			GameObject parent = FindParent(parentName);
			if (parent == null)
			{
				// An unknown parent falls back to GameObject.Find alone, skipping the full
				// hierarchy search.
				return GameObject.Find(objName);
			}
			if (parentName == objName)
			{
				return parent;
			}
			var child = FindWithParent(parent, objName);
			if (child != null)
			{
				return child.gameObject;
			}
		}
		var result = GameObject.Find(objName);
		if (result != null)
		{
			return result;
		}
		result = FindInEntireHierarchy(objName);
		if (result != null)
		{
			LogWarning(string.Format("'{0}' was found searching into all hierarchy, is more efficient to provide a parent.", objName));
			return result;
		}
		return null;
	}


	/// <summary>
	/// The first segment of a slash path such as "Root/Panel" is found globally, searching inactive
	/// objects too; each further segment is looked up as a child of the previous one.
	/// </summary>
	GameObject FindParent(string name)
	{
		if (name == null) 
		{
			name = string.Empty;	
		}
		string[] names = name.Split('/');
		GameObject result = GameObject.Find(names[0]);
		if (result == null)
		{
			result = FindInEntireHierarchy(names[0]);
		}
		if (result == null)
		{
			LogWarning( string.Format("parent '{0}' not found.", name) );
		}
		if (result != null && names.Length > 1)
		{
			for (int i = 1; i < names.Length; i++)
			{
				result = result.GetChildByName(names[i]);
			}
		}
		return result;
	}

	GameObject FindWithParent(GameObject parent, string name)
	{
		// GetComponentsInChildren(true) includes inactive children and the parent itself, and the
		// first name match wins.
		var transforms = parent.GetComponentsInChildren<Transform>(true);
		foreach (var transform in transforms)
		{
			if (transform.name == name)
			{
				return transform.gameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Walks every open scene's roots, inactive objects included; slower than GameObject.Find,
	/// hence the warning in FindObjectByName.
	/// </summary>
	public static GameObject FindInEntireHierarchy(string name)
	{
		for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++) 
		{
			var roots = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects();
			foreach (var root in roots) 
			{
				var transforms = root.GetComponentsInChildren<Transform>(true);
				foreach (var transform in transforms)
				{
					if (transform.name == name)
					{
						return transform.gameObject;
					}
				}
			}
		}
		return null;
	}

	GameObject FindWorldToUIObject(GameObject targetObj)
	{
		// One shared proxy named TutorialWorldToUI is created under the UICamera on first use and
		// reused afterwards.
		var result = GameObject.Find("TutorialWorldToUI");
		if (result == null)
		{
			var uiCamera = GameObject.FindObjectOfType<UICamera>();
			var original = Resources.Load("Tutorial/WorldToUI");
			if (original != null)
			{
				result = Instantiate(original) as GameObject;
				result.name = "TutorialWorldToUI";
				result.transform.SetParent(uiCamera.transform);
			}
			else
			{
				LogWarning("PREFAB NOT FOUND: Tutorial/WorldToUI");
			}
		}
		
		var worldToUI = result.GetComponent<WorldToUIPosition>();

		// Every call passes the new world target to the same proxy's WorldToUIPosition.
		worldToUI.SetParent(targetObj);
		
		return result;
	}

	/// <summary>
	/// Sends two tracking events for "step" with seconds since startup truncated to int; a
	/// non-numeric step is sent as step number 0.
	/// </summary>
	public void TrackEvent()
	{
		lastTrackedStep = Parameter.ParseString(parameters, "step", string.Empty);
		TrackingClient.trackCustomEvent("tutorial_step", Tracking.Parameters(
			"om_platform", TrackingClient.Platform,
			"tutorial_step", lastTrackedStep,
			"tutorial_time_since_start", ((int)Time.realtimeSinceStartup).ToString()
		), null);
		int stepNumber = 0;
		int.TryParse(lastTrackedStep, out stepNumber);
		TrackingClient.trackEvent("tutorialStep", Tracking.Params(
			"stepNumber", stepNumber,
			"timeSinceStart", (int)Time.realtimeSinceStartup
		), true);
	}

	public void NotifyServerTutorialCompleted()
	{
		// Unity SendMessage calls ProfileTutorialCompleted by name on the profile's GameObject.
		PlayerProfile.Instance.SendMessage("ProfileTutorialCompleted");
	}
}
