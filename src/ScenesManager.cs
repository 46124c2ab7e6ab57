/*
 * Tracks the current scene through Unity's scene-loaded event, and loads a new scene additively
 * behind the loading overlay before unloading the scenes loaded earlier.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

public class ScenesManager : MVCElement {
	
	[SerializeField]
	public Scenes currentScene;
	public Scenes nextScene;
	public Scenes prevScene;
	public LoadingOverlay loadingOverlay;

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps a disabled manager from receiving load
	/// events.
	/// </summary>
	void OnEnable () {
		SceneManager.sceneLoaded += this.StartScene;
	}

	void OnDisable () {
		SceneManager.sceneLoaded -= this.StartScene;
	}

	public void StartScene (Scene scene, LoadSceneMode m) {
		this.SetCurrentScene(scene.name);
	}

	private void SetCurrentScene(string sceneName) {
		
		this.currentScene = this.GetCurrentSceneEnum(sceneName);
	}

	public void MainMenuActions() {
		
	}
	public void GameplayActions() {
		
	}
	public void ResetScene() {
			
	}

	public void LoadScene(Scenes _nextScene) {
		Debug.Log (nextScene);
		prevScene = currentScene;
		nextScene = _nextScene;
		StartCoroutine (this.StartLoading());
	}

	private Scenes GetCurrentSceneEnum(string SceneName) {
		
		// Enum.Parse throws if a loaded scene's name is not a Scenes member.
		return (Scenes) Enum.Parse(typeof(Scenes), SceneName);
	}

	/// <summary>
	/// Unloads the given scene asynchronously
	/// </summary>
	/// <param name="sceneToUnload">Scene to unload</param>
	public void UnloadScene(Scenes sceneToUnload)
	{
		SceneManager.UnloadSceneAsync(Enum.GetName (typeof(Scenes), sceneToUnload));
	}

	public void RemoveLoading ()
	{
		// Dismisses the full-screen loading overlay after a half-second delay.
		this.ExecuteDelayed ( this.loadingOverlay.DismissFullScreenLoading, 0.5f);
	}

	IEnumerator StartLoading() {
		this.loadingOverlay.m_loadingText.Deactivate ();
		this.loadingOverlay.m_subLoadingText.Activate ();

		// The load is additive, so the previous scene stays until the loop below unloads every
		// scene except the one at the last index.
		AsyncOperation async = SceneManager.LoadSceneAsync(Enum.GetName (typeof(Scenes), nextScene), LoadSceneMode.Additive);
		while (!async.isDone) {
			yield return null;
		}
		string _prevScene = Enum.GetName(typeof(Scenes), prevScene);
		for (int i = 0; i < SceneManager.sceneCount - 1; i++) {
			SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
		}
	}
}
