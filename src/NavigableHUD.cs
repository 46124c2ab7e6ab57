/*
 * Base element for a HUD piece that has a button. MoveObject hides the piece with an ease-in when
 * isEnabled is true and otherwise shows it with an ease-out, through the overridable
 * ShowHUDAndButton. MoveObject does not change isEnabled itself.
 */
using DBData;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class NavigableHUD : MVCElement
{
    public GameObject gameObjectReference;
    public GameObject objectButton;
    public RectTransform objectRect;
    public RectTransform buttonRect;

    public bool isEnabled = true;

    virtual public void MoveObject()
    {
        if(isEnabled)
        {
            ShowHUDAndButton(false, "EaseInSine");
        }
        else
        {
            ShowHUDAndButton(true, "EaseOutSine");
        }
    }

    virtual public void ShowHUDAndButton(bool canShow, string easeType)
    {
        
    }

    private void ScaleRoulette(Vector3 target)
    {
    }
}
