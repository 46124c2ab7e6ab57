/*
 * Keeps a toggle's animator in step with its value, firing the Pressed trigger when the toggle is
 * on and Normal when it is off.
 */
using UnityEngine;

public class SetToggleGraphicState : MonoBehaviour
{
    /// <summary>
    /// The listener exists only while the component is enabled.
    /// </summary>
    void OnEnable()
    {
        GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(SetAnimation);
    }

    void OnDisable()
    {
        GetComponent<UnityEngine.UI.Toggle>().onValueChanged.RemoveListener(SetAnimation);
    }

    public void SetAnimation(bool state)
    {
        GetComponent<Animator>().SetTrigger(state? "Pressed" : "Normal");
    }
}
