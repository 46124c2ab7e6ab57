/*
 * Flies a key graphic from the key-ready effect to the object tagged "keysHud", then adds to the
 * key count and destroys itself. The parameterless StartCoroutine places and parents the key, then
 * runs the flight. Disabling the object at any point stops the flight and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KeyMovementBehaviour : MVCElement
{
	#region Mono
	/// <summary>
	/// A flight cut short this way never reaches the key-count update.
	/// </summary>
	private void OnDisable()
	{
		StopAllCoroutines();
		
		Destroy(gameObject);
	}
	#endregion
	
	
	#region Public methods
	public Coroutine StartCoroutine()
	{
		GameObject ceilingObj = app.hudManager.treasureHUDHandler.keyClaimButton.parent.gameObject;

		transform.SetParent(ceilingObj.transform);

		RectTransform _currentKeyPosition = GetComponent<RectTransform>();
		_currentKeyPosition.position = app.hudManager.treasureHUDHandler.keysReadyFX
			.GetComponent<RectTransform>()
			.position;

		// SetParent keeps the world scale, so the local scale is reset after reparenting.
		transform.localScale = Vector3.one;
		
		if (isActiveAndEnabled)
		{
			// Unity can't start a coroutine on an inactive object, so null is returned instead.
			return StartCoroutine(Co_MoveToIslandCeiling());
		}

		return null;
	}
	#endregion
	
	
	#region Private methods

	IEnumerator Co_MoveToIslandCeiling()
	{
		GameObject _islandFloor = GameObject.FindWithTag("claimButton");
		// Starting at −1 gives about one second of stillness. After that the timer runs at 1.5
		// units per second. The key moves only while the timer is below 0.65 (about 0.43 s), then
		// holds still for roughly 0.23 s before finishing.
		float _timer = -1;

		Vector3 _currentPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		Vector3 _finalPosition = GameObject.FindWithTag("keysHud").transform.position;

		float _xPos = transform.position.x;
		
		while (_timer < 1)
		{
			if (_timer <= 0)
			{
				_timer += Time.deltaTime;
			}
			else
			{
				_timer += Time.deltaTime * 1.5f;

				if (_timer >= 1)
				{
					_timer = 1;
				}
				else if (_timer < 0.65f)
				{
					float _yPos = OutCubic(_timer, _currentPosition.y, _finalPosition.y - _currentPosition.y, 0.65f);

					_xPos = OutCubic(_timer, _currentPosition.x, _finalPosition.x - _currentPosition.x, 0.65f);
					float posX = Mathf.Lerp(_xPos, _islandFloor.transform.position.x, _timer);

					transform.position = new Vector3(_xPos, _yPos, transform.position.z);
				}
			}

			yield return null;
		}
		
		// Reached only when the timer hits 1.
		app.hudManager.treasureHUDHandler.UpdateKeyCountText(1);

		Destroy(gameObject);
	}

	/// <summary>
	/// Cubic ease-out: t is the elapsed time, b the start, c the change and d the duration. For
	/// example, with t = 0.325 and d = 0.65, t/d − 1 = −0.5, which gives 1 − 0.125 = 0.875, or
	/// 87.5% of the way.
	/// </summary>
	private float OutCubic(float t, float b, float c, float d)
	{
		return c * ((t = t / d - 1) * t * t + 1) + b;
	}
	
	private float InCubic(float t, float b , float c, float d)
	{
		return c * ((t =  t / d) * t * t ) + b;
	}

	private float FastEasing(float t, float b, float c, float d)
	{
		t /= d;
		return b + c * t;
	}
	#endregion
}
