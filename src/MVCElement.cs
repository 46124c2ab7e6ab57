/*
 * Gives scene components shortcuts to the application singleton and its current scene.
 */
using UnityEngine;

public class MVCElement : MonoBehaviour
{
	#region Properties

	public MVCApplication app
	{
		get
		{
			return MVCApplication.instance;
		}
	}

	public MVCScene scene
	{
		get
		{
			return MVCApplication.instance.scene;
		}
	}

	#endregion
}
