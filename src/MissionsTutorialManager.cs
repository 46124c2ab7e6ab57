/*
 * Runs the missions tutorial as a chain of callbacks. The quest controller sets a tutorial quest
 * and a message explains it. A tutorial hand then points at the quests panel button, and tapping
 * it opens the missions menu and shows four more messages. The last message ends the tutorial. The
 * back button stays blocked from start to end, and touches are disabled while the hand is shown,
 * so only the hand's tap moves the flow on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class MissionsTutorialManager : MVCElement
{
    public TutorialMessageHUD missionsTutorialMessageHUD;
    public TutorialHandManager missionsTutorialHandManager;

    public void StartMissionsTutorial()
    {
        app.hudManager.interactionManager.BlockBackButton = true;
        // The message HUD opens only when the quest controller calls back, so the messages come
        // after the tutorial quest is set.
        app.controller.questController.SetTutorialQuest(() =>
        {
            SetupMessageHUD();
        });
    }

    public void SetupMessageHUD()
    {
        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_missions_1"));

        SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
        missionsTutorialMessageHUD.OpenTutorialMessage(_textList, OnTutorialMessagesOver);
    }

    void OnTutorialMessagesOver()
    {
        app.hudManager.interactionManager.DisableAllTouches();
        // The tap action is set before the hand is enabled, so tapping the hand runs OpenMissions.
        missionsTutorialHandManager._currentHandAction = OpenMissions;
        missionsTutorialHandManager.SetHandTapGesture();
        missionsTutorialHandManager.SetHandPosition(app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.transform.position);
        missionsTutorialHandManager.EnableHand();
    }

    void OpenMissions()
    {
        app.hudManager.screenNavigationHandler.MoveMissionsMenuByButton();

        app.hudManager.interactionManager.DisableAllTouches();
        List<string> _textList = new List<string>();
        _textList.Add(Localization.Instance.GetText("tutorial_missions_2a"));
        _textList.Add(Localization.Instance.GetText("tutorial_missions_2b"));
        _textList.Add(Localization.Instance.GetText("tutorial_missions_2c"));
        _textList.Add(Localization.Instance.GetText("tutorial_missions_2d"));

        // The messages open one second after the menu move starts, and touches stay disabled until
        // EndMissionsTutorial turns them back on.
        this.ExecuteDelayed(() =>
        {
            missionsTutorialMessageHUD.OpenTutorialMessage(_textList, EndMissionsTutorial);
            SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
        },1.0f);

    }

    void EndMissionsTutorial()
    {
        // Destroy takes effect at the end of the frame, so the cleanup calls below still run.
        Destroy(this.gameObject);
        app.hudManager.interactionManager.EnableAllTouches();
        app.hudManager.interactionManager.DisableGestures();
        app.hudManager.interactionManager.BlockBackButton = false;

        UserDB.UpdateInGameTutorial(DBData.InGamePlayTutorial.Missions);
        app.hudManager.popUpsHandler.petQuestsPopup.isFirstTime = false;

        // Calls the same menu move used in OpenMissions again, then hands control to the next
        // startup step.
        app.hudManager.screenNavigationHandler.MoveMissionsMenuByButton();

        app.NextStartupStep();
    }
}
