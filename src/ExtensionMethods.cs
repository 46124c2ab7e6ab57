using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

/// <summary>
/// Extension methods.
/// </summary>
public static class ExtensionMethods
{
	/// <summary>
	/// Sets the text of a canvas-containing UI button.
	/// <param name="button">Button.</param>
	/// <param name="text">Text.</param>
	/// </summary>
	public static void SetButtonText(this Button button, string text)
	{
		//Get first instance of TextMeshProUGUI in button children
		TextMeshProUGUI btnText = button.GetComponentInChildren<TextMeshProUGUI>();
		// Buttons with no TextMeshProUGUI child are left unchanged instead of throwing.
		if(btnText != null)
		{
		    btnText.text = text;	
		}
	}

	public static void ResetScale(this Transform transf)
	{
		transf.localScale = Vector3.one;
	}

	public static void ResetPosition(this Transform transf)
	{
		transf.localPosition = Vector3.zero;
	}

	public static List<Transform> GetChildrenWithTag(this Transform transf, string tagName)
	{
		// GetComponentsInChildren includes the root and inactive-free children only, so the root
		// itself can match and inactive children are skipped.
		Transform[] childTransforms = transf.GetComponentsInChildren<Transform>();	
		List<Transform> children = new List<Transform>();

		for(int i = 0; i<childTransforms.Length; i++)
		{
			if(childTransforms[i].gameObject.tag == tagName)
				children.Add(childTransforms[i]);
		}

		return children;
	}

	public static List<Transform> GetChildrenWithName(this Transform transf, string name)
	{
		Transform[] childTransforms = transf.GetComponentsInChildren<Transform>();	
		List<Transform> children = new List<Transform>();

		for(int i = 0; i<childTransforms.Length; i++)
		{
			if(childTransforms[i].gameObject.name == name)
				children.Add(childTransforms[i]);
		}

		return children;
	}

	/// <summary>
	/// Execute method as soon container hierarchy is activated. 
	/// </summary>
	/// <param name="mono">Class that is going to execute the coroutine</param>
	/// <param name="gameObject">Object responsable by method below.</param>
	/// <param name="method">Method.</param>
	public static Coroutine ExecuteAfterActive(this MonoBehaviour mono, GameObject gameObject, System.Action method)
	{
		// StartCoroutine fails on an inactive object, so this returns null and the method never
		// runs; callers must handle the null.
		if(mono.gameObject.activeInHierarchy)
		{
			return mono.StartCoroutine(WaitForGameobJectActive(gameObject, method));
		}
		else
		{
			Debug.LogWarning("GameObject deactivated on hierarchy. Could not execute!");
		    return null;	
		}
		
	}

	private static IEnumerator WaitForGameobJectActive (GameObject gameObject, System.Action method)
	{
		//Wait while gameobject reference is not null and is not active on hierarchy
		while(gameObject && !gameObject.activeInHierarchy)
		{
			yield return null;
		}

		//If the gameObject stays valid on scene, invoke it's method and end coroutine
		if(gameObject)
		{
			method();
		}
		
	}


	/// <summary>
	/// Executes method after delay.
	/// </summary>
	/// <returns>Coroutine object</returns>
	/// <param name="mono">Class that is going to execute the coroutine</param>
	/// <param name="method">Method.</param>
	/// <param name="delay">Delay time in seconds.</param>
	public static Coroutine ExecuteDelayed(this MonoBehaviour mono, Action method, float delay = 0f)
	{
		// When inactive, nothing runs and null is returned, unlike the generic overloads below.
		if(mono.gameObject.activeInHierarchy)
		{
			return mono.StartCoroutine(ExecuteDelayedCoroutine(method, delay));
		}
		else
		{
			Debug.LogWarning("GameObject deactivated on hierarchy. Could not execute!");
			return null;
		}
		
	}

	private static IEnumerator ExecuteDelayedCoroutine(Action method, float delay)
	{
		// WaitForSeconds uses scaled time, so a time scale of zero stalls the call.
		yield return new WaitForSeconds(delay);
		method();
	}

	/// <summary>
	/// Executes method with single parameter after delay.
	/// </summary>
	/// <returns>The delayed.</returns>
	/// <param name="mono">Class that is going to execute the coroutine</param>
	/// <param name="method">Method.</param>
	/// <param name="param1">Param1.</param>
	/// <param name="delay">Delay.</param>
	/// <typeparam name="T">Type of parameter</typeparam>
	public static void ExecuteDelayed<T>(this MonoBehaviour mono, Action<T> method, T param1, float delay)
	{
		// When inactive the delay is skipped and the method runs at once, so callers always get
		// the call.
		if(mono.gameObject.activeInHierarchy)
		{
			 mono.StartCoroutine(ExecuteDelayedCoroutine<T>(method, param1, delay));
		}
		else
		{
			Debug.LogWarning("GameObject deactivated on hierarchy. DELAY IGNORED!");
			method(param1);
		}
		
	}

	public static void ExecuteDelayed<T, K>(this MonoBehaviour mono, Action<T, K> method, T param1, K param2, float delay)
	{
		if(mono.gameObject.activeInHierarchy)
		{
			mono.StartCoroutine(ExecuteDelayedCoroutine<T, K>(method, param1, param2, delay));
		}
		else
		{
			Debug.LogWarning("GameObject deactivated on hierarchy. DELAY IGNORED!");
			method(param1, param2);
		}
		
	}

	private static IEnumerator ExecuteDelayedCoroutine<T>(Action<T> method, T param1, float delay)
	{
		yield return new WaitForSeconds(delay);
		method(param1);
	}

	private static IEnumerator ExecuteDelayedCoroutine<T, K>(Action<T, K> method, T param1, K param2, float delay)
	{
		yield return new WaitForSeconds(delay);
		method(param1, param2);
	}

	public static void Activate(this GameObject go)
	{
		go.SetActive(true);
	}
	public static void Deactivate(this GameObject go)
	{
		go.SetActive(false);
	}

	/// <summary>
	/// Converts a long number to display in greatest unit: 1000000 = 1M; 10000 = 10K; 5000 = 5,000
	/// </summary>
	/// <returns>The to string.</returns>
	/// <param name="value">Number to be converted in string with units.</param>
	/// <param name="raw">IF set to <c>true</c> [raw]; number is returned as plain digits, without separators or units.</param>
	public static string ToString(this long value, bool raw = false)
	{ 
		if (raw)
		{
			return value.ToString();
		}
		else
		{
			// 2500000 gives "3M" because the format rounds; 25000 gives "25K"; 5000 gives "5,000".
			// Negative values always take the last branch.
			if (value >= Mathf.Pow(10, 6))
			{
				return value.ToString("#,##0,,M"); //bigger equal 1000000
			}
			else if (value >= Mathf.Pow(10, 4))
			{
				return value.ToString("#,##0,K"); //bigger equal 10000
			}
			else
			{
				return value.ToString("#,##0"); //anything
			} 
		}
	}

    ///Switches the asset and performs two handler's executions for Pre and Pos switching
    public static void SwitchDataAssetAndReset(this SkeletonAnimation skeleton, SkeletonDataAsset dataAsset, string initialSkinName)
    {
        // The handler must see the old skeleton before the swap and the new one after; keeping
        // this order keeps its event hooks attached.
        SpineAnimationEventHandler.PrepareToSwitch(skeleton.gameObject);

        HandleSwitchDataAsset(skeleton, dataAsset, initialSkinName);

        SpineAnimationEventHandler.AfterSwitch(skeleton.gameObject);
    }

    public static void SwitchPetDataAssetAndReset(this SkeletonAnimation skeleton, SkeletonDataAsset dataAsset, string initialSkinName, PetType petType)
    {
        PetSpineEventHandler.PrepareToSwitch(skeleton.gameObject, petType);

        HandleSwitchDataAsset(skeleton, dataAsset, initialSkinName);

        PetSpineEventHandler.AfterSwitch(skeleton.gameObject);
    }

    private static void HandleSwitchDataAsset(SkeletonAnimation skeleton, SkeletonDataAsset dataAsset, string initialSkinName)
    {
        skeleton.skeletonDataAsset = dataAsset;
        skeleton.initialSkinName = initialSkinName;
        // ClearState is only called on an active and enabled skeleton; Initialize(true) then
        // rebuilds from the new asset.
        if (skeleton.isActiveAndEnabled)
            skeleton.ClearState();
        skeleton.Initialize(true);
    }

    /// Util override
    public static void SwitchDataAssetAndReset(this PetType petType, SkeletonAnimation skeleton, string initialSkinName, Action switchCB = null)
    {
        // The switch completes asynchronously; switchCB runs after the pet is assigned, never
        // immediately.
        AssetsManager.instance.AssignPet(petType, skeleton, initialSkinName, () =>
        {
            if (switchCB != null)
                switchCB();
        });
    }

    public static void PlayPetSound(this PetType petType, PetSounds petSound)
    {
        // Compares enum order numerically, so pet voice lines only play in AttackState or any
        // state declared after it.
        if ((int)MVCApplication.instance.gameStatus >= (int)GameStatus.AttackState)
        {
            SoundManager.instance.PlayLocution(petType, petSound);
        }
    }
}
