/*
 * Slides and scales the roulette panel into and out of view with iTween, and sets up the wheel the
 * first time it is shown. ShowHUDAndButton starts a position tween and a scale tween at the same
 * moment. iTween calls RouletteGo and ScaleGuiElement by name with each tweened value.
 * FirstShowRoulette works only from the construction screen: it parks the panel in its hidden
 * pose, loads the wheel tables from server config into the roulette model, and hands the bottom
 * screen to the roulette once the world sprites are set. ToggleUpgradeButton shows the upgrade
 * container and hides a set of objects, or the reverse.
 */
using System.Linq;
using DBData;
using UnityEngine;
using UnityEngine.UI;

public class RouletteHUDHandler : NavigableHUD
{
    public GameObject multiplierButton;
    public Button islandTouchButton;
    public GameObject [] upgradeHideObjects;
    public GameObject upgradeButtonContainer;    
    

    public override void ShowHUDAndButton(bool canShow, string easeType)
    {

        Vector3 activePos = new Vector3(                    objectRect.anchoredPosition.x ,objectRect.anchoredPosition.y, 0f);
        Vector3 inactivePos;
        Vector3 scaleValue = new Vector3(0.85f, 1f, 1f);

        SoundManager.instance.TransitionAudioSnapshots("Default", SoundManager.instance.shortSnapshotTransitionTime);

        if (canShow)
        {
            // When showing, the tween starts from the current anchored x/y but keeps the current
            // local z; hiding starts from z 0.
            activePos = new Vector3(                    objectRect.anchoredPosition.x, objectRect.anchoredPosition.y, objectRect.localPosition.z);
            // RouletteGo writes into localPosition, so the shown resting place is local (0,0,0).
            inactivePos = Vector3.zero;
            scaleValue = Vector3.one; 
            ScaleRoulette(scaleValue);
            
            objectButton.Activate();
            multiplierButton.Activate();
            app.view.deckView.SetDeckToSpinMode();
        }
        else
        {
            activePos = new Vector3(                    objectRect.anchoredPosition.x ,objectRect.anchoredPosition.y , 0f);
            // Off-screen pose: left by twice the panel width and pushed back in z by 1.5 screen
            // heights. For example, a 400-wide panel on a 1920-high screen goes to (-800, 0,
            // -2880).
            inactivePos = (new Vector3(-objectRect.rect.width * 2, 0f, -Screen.height * 1.5f));
            scaleValue = new Vector3(0.85f, 1f, 1f);
            ScaleRoulette(scaleValue);
            objectButton.Deactivate();
            multiplierButton.Deactivate();
        }
                
        // isEnabled changes at once, before the one-second tween ends.
        isEnabled = canShow;
        // The onupdate target is looked up by its string name "RouletteGo", so renaming that
        // method stops the panel moving without a compile error.
        iTween.ValueTo(objectRect.gameObject, iTween.Hash("from", activePos, "to", inactivePos, "time", 1f, "easeType", easeType,
                     "onupdatetarget", gameObject, "onupdate", "RouletteGo"));
    }
        

    /// <summary>
    /// Tweens from the current localScale to target over one second; ScaleGuiElement receives each
    /// step.
    /// </summary>
    private void ScaleRoulette(Vector3 target){
        Vector3 scaleActivePos = new Vector3(                    objectRect.localScale.x ,objectRect.localScale.y, objectRect.localScale.z);

        iTween.ValueTo(objectRect.gameObject, iTween.Hash("from", scaleActivePos, "to", target, "time", 1f, "easeType", "EaseInSine",
                     "onupdatetarget", gameObject, "onupdate", "ScaleGuiElement")); 
    }

    /// <summary>
    /// Called by name from iTween with the tweened value, which is a scale.
    /// </summary>
    private void ScaleGuiElement(Vector3 scale)
    {
        objectRect.localScale = scale;
    }

    /// <summary>
    /// Called by name from iTween with the tweened value, which is a local position.
    /// </summary>
    private void RouletteGo(Vector3 position)
    {
        objectRect.localPosition = position;
    }


    public void ToggleUpgradeButton(bool activate)
    {
        // Each hide object takes the opposite state of the container, so either the container or
        // these objects are visible, never both.
        for (int i = 0; i < upgradeHideObjects.Length; i++)
        {
            upgradeHideObjects[i].SetActive(!activate);
        }
        upgradeButtonContainer.SetActive(activate);
    }

    public void FirstShowRoulette()
    {
        // From any other bottom screen nothing happens. Because the callback sets the screen to
        // Roulette, a second call does nothing.
        if (app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Construction)
        {
            SoundManager.instance.TransitionAudioSnapshots("Default", SoundManager.instance.shortSnapshotTransitionTime);

            // Matches the hidden pose and 0.85 width scale that ShowHUDAndButton(false) uses.
            objectRect.transform.position = new Vector3(-objectRect.rect.width * 2, 0f, -Screen.height * 1.5f);
            objectRect.transform.localScale = new Vector3(0.85f, 1f, 1f);
            isEnabled = false;

            RouletteUtils.app = app;
            // The model tables come from server JSON and are filled before InitiateRoulette runs.
            app.model.RouletteModel.wheelSliceChances = app.serverJsonManager.GetDictionaryOfIntList("Wheel_SliceChance");
            app.model.RouletteModel.wheelSliceValues = app.serverJsonManager.GetDictionaryOfIntList("Wheel_SliceValues");
            app.model.RouletteModel.wheelUpgradeOrder = app.serverJsonManager.GetIntList("Wheel_UpgradeOrder");
            app.model.RouletteModel.rouletteReference.InitiateRoulette();
            // Everything below waits until the per-world roulette sprites are set.
            app.view.rouletteView.SetRouletteSpritePerWorld(() =>
                {
                    app.view.rouletteView.SetUpSpinCounterSlider();
                    app.view.rouletteView.SetTimerBGColor();
                    app.controller.rouletteController.CheckSpinsStatus();
                    app.model.RouletteModel.FillRouletteData(RouletteType.Default);
                    app.view.rouletteView.UpdateSpinsValueHUD();

                    this.MoveObject();
                    app.hudManager.screenNavigationHandler.constructionHUDManager.isEnabled = true;
                    app.hudManager.screenNavigationHandler.constructionHUDManager.MoveObject();
                    app.hudManager.screenNavigationHandler.currentBottomGameScreen =
                        BottomGameScreens.Roulette;
                    // Touches stay off for one second, the length of the panel tweens, while
                    // island action buttons are disabled.
                    app.hudManager.interactionManager.DisableAllTouches();
                    app.model.IslandsModel.PlayerIsland.DisableActionButtons();
                    this.ExecuteDelayed(app.hudManager.interactionManager.EnableAllTouches, 1f);

                    SoundManager.instance.PlaySoundEffect(AudioNames.Play_TransitionBuildToRoulette.ToString());
                }
            );
        }
    }

    
}
