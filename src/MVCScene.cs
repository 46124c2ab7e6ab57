/*
 * On enable, registers itself as the application's current scene and runs StartScene, which finds
 * the HUD manager and activates and orders the controllers; Notify forwards actions to the
 * controller.
 */
using UnityEngine;

public class MVCScene : MonoBehaviour {
	public MVCApplication application;

	public InGameObjectReferences inGameObjectReferences;
	public MVCModel model;
	public MVCView view;
	public MVCController controller;
	public HUDManager hudManager;

	void OnEnable ()
	{
		this.application = MVCApplication.instance;
		this.application.scene = this;
		StartScene ();
	}

	public virtual void StartScene()
	{
		hudManager = FindObjectOfType<HUDManager>();
		this.controller.gameObject.SetActive (true);
		this.controller.OrderControllers ();
	}

	//Controller responde notifications from the view of from the model
	public void Notify(string action, Object target = null, params object[] data) {
		
		this.controller.OnNotification(action, target, data);   
	}
}
