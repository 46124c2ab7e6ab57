using UnityEngine;

/// <summary>
/// Empty behaviour with no state.
/// </summary>
public class InputModel : MonoBehaviour {

	// Update is called once per frame
	void Update () {
	
	}
}
