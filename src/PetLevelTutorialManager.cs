/*
 * Walks the player through levelling up a pet with a chain of callbacks. Each step opens a message
 * HUD or places a tutorial hand, and the hand's tap runs the next step. The steps are: intro
 * message, hand on the main options button, open that menu, hand on the pets button after one
 * second, open the pet list with scrolling off, hand on the first list entry, open the Pig pet's
 * panel, hand on its level-up button, tutorial level-up, final message, cleanup. Touches are
 * disabled before each hand appears, so only the hand's tap moves the flow on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PetLevelTutorialManager : MVCElement
{
    public TutorialMessageHUD petLevelTutorialMessageHUD;
    public TutorialHandManager petLevelTutorialHandManager;
    
    public void StartPetLevelTutorial()
    {
        SetupMessageHUD();
        app.hudManager.interactionManager.DisableAllTouches();
    }

    public void SetupMessageHUD()
    {
        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_petLevelUp_1"));
        SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");

        // HandToOpenMenu runs after the player has gone through the message.
        petLevelTutorialMessageHUD.OpenTutorialMessage( _textList, HandToOpenMenu);
    }

    void HandToOpenMenu()
    {
        var buttonPosiiton = app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.mainButton.transform.position;

        app.hudManager.interactionManager.DisableAllTouches();
        petLevelTutorialHandManager._currentHandAction = OpenMenu;
        petLevelTutorialHandManager.SetHandTapGesture();
        // The hand sits 15 units right of the button and is turned 120 degrees around Z; OpenMenu
        // sets the rotation back to zero for the later hands.
        petLevelTutorialHandManager.SetHandPosition(new Vector3(buttonPosiiton.x + 15f, buttonPosiiton.y, buttonPosiiton.z));
        petLevelTutorialHandManager.SetHandRotation (new Vector3 (0, 0, 120));
        petLevelTutorialHandManager.EnableHand();
    }

    void OpenMenu()
    {
        app.hudManager.screenNavigationHandler.MoveMainOptionsMenuByButton();
        app.hudManager.interactionManager.DisableAllTouches();

        // The pets button position is read inside the delayed call, one second after the menu move
        // starts, not before it.
        this.ExecuteDelayed(()=>
        {
            var buttonPosiiton = app.inGameObjectReferences.petsButtonReference.transform.position;

            petLevelTutorialHandManager._currentHandAction = OpenPetList;
            petLevelTutorialHandManager.SetHandTapGesture();
            petLevelTutorialHandManager.SetHandRotation (new Vector3 (0, 0, 0));
            petLevelTutorialHandManager.SetHandPosition(new Vector3(buttonPosiiton.x - 3f, buttonPosiiton.y - 3, buttonPosiiton.z));
            petLevelTutorialHandManager.EnableHand();
        },1.0f);
    }

    void OpenPetList()
    {
        // List scrolling is turned off so the first entry stays under the hand; OpenPetRoom turns
        // it back on.
        app.hudManager.popUpsHandler.petListPopup.m_scrollRect.enabled = false;
        app.hudManager.popUpsHandler.petListPopup.Open(() =>
        {
            List<string> _textList = new List<string>();
            _textList.Add(Localization.Instance.GetText("tutorial_petLevelUp_2"));
            SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");

            petLevelTutorialMessageHUD.OpenTutorialMessage(_textList, HandToPetRoom);
        });
    }

    void HandToPetRoom()
    {
        // The hand targets the first child of the list content, while OpenPetRoom opens the Pig
        // pet's panel whatever entry is shown there.
        var buttonPosiiton = app.hudManager.popUpsHandler.petListPopup.m_pnlContent.transform.GetChild(0).position;

        app.hudManager.interactionManager.DisableAllTouches();
        petLevelTutorialHandManager._currentHandAction = OpenPetRoom;
        petLevelTutorialHandManager.SetHandTapGesture();
        petLevelTutorialHandManager.SetHandPosition(new Vector3(buttonPosiiton.x - 3f, buttonPosiiton.y - 5, buttonPosiiton.z));
        petLevelTutorialHandManager.EnableHand();
    }


    void OpenPetRoom()
    {
        app.hudManager.popUpsHandler.petListPopup.m_scrollRect.enabled = true;
        // Find returns null when the user has no Pig pet, and that null is what OpenPanel
        // receives.
        app.hudManager.popUpsHandler.petPopup.OpenPanel(app.model.UserModel.pets.Find(p => p.PetType == PetType.Pig));

        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_petLevelUp_3a"));
        _textList.Add(Localization.Instance.GetText("tutorial_petLevelUp_3b"));
        SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
        petLevelTutorialMessageHUD.OpenTutorialMessage(_textList, HandToLevelUp);
    }

    void HandToLevelUp ()
    {
        var buttonPosition = app.hudManager.popUpsHandler.petPopup.m_levelUpButton.transform.position;

        app.hudManager.interactionManager.DisableAllTouches();
        petLevelTutorialHandManager._currentHandAction = LevelUpPet;
        petLevelTutorialHandManager.SetHandTapGesture();
        petLevelTutorialHandManager.SetHandPosition(new Vector3(buttonPosition.x - 2f, buttonPosition.y, buttonPosition.z));
        petLevelTutorialHandManager.EnableHand();
    }

    void LevelUpPet()
    {
        app.hudManager.interactionManager.DisableAllTouches();
        // This object's Image is hidden while the level-up plays and is shown again in the
        // callback, before the last message.
        GetComponent<Image>().enabled = false;

        app.hudManager.popUpsHandler.petPopup.TutorialLevelUp(() =>
        {
            List<string> _textList = new List<string>();
            GetComponent<Image>().enabled = true;
            SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
            _textList.Add(Localization.Instance.GetText("tutorial_petLevelUp_4"));
            petLevelTutorialMessageHUD.OpenTutorialMessage(_textList, EndTutorial);
        });
    }

    void EndTutorial()
    {
        // Destroy is deferred to the end of the frame, so the cleanup below still runs.
        Destroy(this.gameObject);
        app.hudManager.interactionManager.EnableAllTouches();
        app.hudManager.interactionManager.DisableGestures();
        app.hudManager.interactionManager.BlockBackButton = false;

        UserDB.UpdateInGameTutorial(DBData.InGamePlayTutorial.PetRoom);
        // Finishing this tutorial also marks the missions tutorial as done, and both popups stop
        // treating their next open as the first.
        UserDB.UpdateInGameTutorial(DBData.InGamePlayTutorial.Missions);

        app.hudManager.popUpsHandler.petQuestsPopup.isFirstTime = false;
        app.hudManager.popUpsHandler.petPopup.isFirstTime = false;
    }

}
