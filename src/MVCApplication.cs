/*
 * Keeps one persistent application object that routes notifications to the current scene, exposes
 * the scene's model, view, controller and HUD through pass-through properties, and forwards
 * Unity's Update and FixedUpdate ticks to delegates unless the game state is Paused.
 * AwakeApplication sets the static instance the first time and destroys any later copy, so callers
 * should use its return value. A queue of startup actions runs one step at a time:
 * StartStartupQueue moves the HUD aside, each step calls NextStartupStep to advance, and
 * EndStartupQueue brings the HUD back and turns touches on again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// This is the small directly accessible object that responds to everything.
/// </summary>
public class MVCApplication : MonoBehaviour
{
	/// <summary>
	/// This is the singleton object.
	/// </summary>
	public static MVCApplication instance;

	#region Properties

	public MVCScene scene;

	public ScenesManager scenesManager;

	public GameStates gameState;

    private bool isGameOver;

	public bool pause;

	public Reporter ReporterObject;

    public GameStatus gameStatus = GameStatus.GAMEPLAY_DEFAULT;

	public List<Action> startupQueue = new List<Action>();

	#endregion

	#region MVC

    public MVCApplication AwakeApplication()
    {
        // A second copy, such as one loaded with a new scene, finds instance already set and
        // destroys itself at once, so the first object, kept alive by DontDestroyOnLoad, stays the
        // only one.
        if (instance != null && instance != this)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            Input.multiTouchEnabled = false;

            instance = this;
            DontDestroyOnLoad(this.gameObject);

            // Seed is minute times month plus second: minute 10, month 3, second 5 gives 10*3+5 =
            // 35.
            UnityEngine.Random.InitState((DateTime.Now.Minute * System.DateTime.Now.Month) + System.DateTime.Now.Second);
        }
        
        return instance;
    }

    public void StartScene()
    {
		// The bool cast uses Unity's object test, so a destroyed scene counts as missing as well
		// as a null one.
		if ((bool)scene)
		{
			scene.StartScene();
		}
    }

    public void AfterLogin()
    {
        Notify("start.one", null);
    }

    public void CallStart2()
    {
        Notify("start.two", null);
    }

    public void CallMVCStart()
    {
        mvcStart();

        StartCompleted = true;
    }

    public void StartStartupQueue()
    {
        // Three cases: a queue that is not yet running moves the HUD to the start layout and runs
        // its first step one second later; a call while a run is active ends the run; with nothing
        // queued only the upgrade button and touches are refreshed.
        if (startupQueue.Count > 0 && StartupRunning == false)
        {
            StartupRunning = true;
            hudManager.screenNavigationHandler.GoToGameStart(() =>
            {
                FlowManager.SetScreen(FlowManager.screen.Roulette);
                NextStartupStep();
            });
        }
        else if (StartupRunning)
        {
            EndStartupQueue();
            FlowManager.SetScreen(FlowManager.screen.Roulette);
        }
        else {
                hudManager.upperHUDHandler.UpdateSliceUpgradeButtonValue(() =>
                {
                    hudManager.interactionManager.EnableAllTouches();
                    hudManager.upperHUDHandler.CheckIfUpgradable(true);
                    FlowManager.SetScreen(FlowManager.screen.Roulette);
                });
        }

    }

	/// <summary>
	/// A query with a side effect: when the queue is empty but a run is still flagged, it also ends
	/// that run.
	/// </summary>
	public bool NeedStartup()
	{
		if (startupQueue.Count > 0)
		{
			return true;
		}
		if (StartupRunning)
		{
			EndStartupQueue();
		}

		return false;
	}

	public bool StartupRunning = false;

	/// <summary>
	/// The action is removed before it is invoked, so an action that calls NextStartupStep again
	/// sees the shorter queue. Touches stay off until EndStartupQueue turns them back on after the
	/// last step.
	/// </summary>
	public void NextStartupStep()
	{
		if (startupQueue.Count > 0)
		{
			hudManager.interactionManager.DisableAllTouches();
			var x = startupQueue[0];
			startupQueue.RemoveAt(0);
			x();
		}
		else if (StartupRunning)
		{
			EndStartupQueue();
		}
	}

	public void EndStartupQueue()
	{
		// Clearing the flag first keeps later NeedStartup or NextStartupStep calls from ending the
		// run a second time.
		StartupRunning = false;
        hudManager.screenNavigationHandler.BackFromGameStart(() =>
        {
            hudManager.upperHUDHandler.UpdateSliceUpgradeButtonValue(() =>
            {
                hudManager.interactionManager.EnableAllTouches();
                hudManager.upperHUDHandler.CheckIfUpgradable(true);
            });
           
        });
    }

	/// <summary>
	/// These properties read scene on every access, so they throw while scene is unset.
	/// </summary>
	public InGameObjectReferences inGameObjectReferences {
		get {
			return scene.inGameObjectReferences;
		}
	}

	public MVCModel model
	{
		get
		{
			return scene.model;
		}
	}

	public MVCView view
	{
		get
		{
			return scene.view;
		}
	}

	public MVCController controller
	{
		get
		{
			return scene.controller;
		}
	}

	public HUDManager hudManager
	{
		get
		{
			return scene.hudManager;
		}
	}

    public bool StartCompleted { get; set; }

    public delegate void MVCStart();
	public MVCStart mvcStart;

	public delegate void MVCFixedUpdate();
	public MVCFixedUpdate mvcFixedUpdate;

	public delegate void MVCUpdate();
	public MVCUpdate mvcUpdate;

	public bool IsGameOver
	{
		get
		{
			return isGameOver;
		}

		set
		{
			isGameOver = value;
		}
	}

    #endregion

    public GameStates GetCurrentGameScene()
    {
        return gameState;
    }

    public void Notify(string action, UnityEngine.Object target = null, params object[] data)
    {
        scene.Notify(action,target,data);
    }

	/// <summary>
	/// Unlike Notify, this goes straight to the controller and drops the message once IsGameOver is
	/// set.
	/// </summary>
	public void InGamePlayNotify(string action, UnityEngine.Object target = null, params object[] data)
	{
		if (IsGameOver)
		{
			return;
		}

		controller.OnNotification(action, target, data);
	}

	void Update()
	{
		if (mvcUpdate != null && gameState != GameStates.Paused)
		{
			mvcUpdate();
		}
	}

	void FixedUpdate()
	{
		if (mvcFixedUpdate != null && gameState != GameStates.Paused)
		{
			mvcFixedUpdate();
		}
	}

	/// <summary>
	/// Flips only between Gameplay and Paused; any other state is left unchanged.
	/// </summary>
	public void Pause()
	{
		if (gameState == GameStates.Gameplay)
		{
			gameState = GameStates.Paused;
		}
		else
		{
			if (gameState == GameStates.Paused)
			{
				gameState = GameStates.Gameplay;
			}
		}
	}

	public delegate void PauseGame();
	public PauseGame pauseGame;

    public JSONManager serverJsonManager;

    public VersionManager.ServerType server;

	public void OnGUI()
	{
		// Font height is 4% of the screen: on a 1920-pixel screen it is 76 pixels, and the label's
		// top edge sits at 1844.
		if (server == VersionManager.ServerType.Review)
		{
			GUIStyle style = new GUIStyle();
			style.fontStyle = FontStyle.Bold;
			style.normal.textColor = Color.white;
			style.fontSize = (int)(Screen.height * 0.04f);
			GUI.Label(new Rect(0, Screen.height - style.fontSize, Screen.width, style.fontSize), "REVIEW server", style);
		}
		else
		{
			if (server == VersionManager.ServerType.Preview)
			{
				GUIStyle style = new GUIStyle();
				style.fontStyle = FontStyle.Bold;
				style.normal.textColor = Color.red;
				style.fontSize = (int)(Screen.height * 0.04f);
				GUI.Label(new Rect(0, Screen.height - style.fontSize, Screen.width, style.fontSize), "DEV server", style);
			}
		}

	}

	public Coroutine ForPausedLength()
	{
		return StartCoroutine(PauseRoutine());
	}

	public IEnumerator PauseRoutine()
	{
		// Polls once per physics step while paused, then waits for the end of the frame, so even
		// with no pause the wait lasts until the end of the frame.
		while (gameState == GameStates.Paused)
		{
			yield return new WaitForFixedUpdate();
		}
		yield return new WaitForEndOfFrame();
	}
}
