/*
 * Shows the scrollable list of the player's pets. Open puts up a loading panel, blocks touches and
 * hides the main options, then fetches pets from the database. It fills list items in a coroutine
 * before swapping to the content panel. Items are pooled in m_petList and reused by index across
 * refreshes, and the pet detail panel also runs UpdatePets after a level-up. An optional onLoad
 * action waits for the next content display and is then dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class PetListHUDHandler : MVCElement
{
    public GameObject m_petLisItemPrefab;
    
    // Scroll rect to populate with the pets
    public ScrollRect m_scrollRect;
    
    public GameObject m_pnlContent;
    public GameObject m_pnlLoading;
    
    List<PetListItem> m_petList = new List<PetListItem>();
    /// <summary>
    /// Set by Open only when a non-null action is passed, so an earlier action survives a later
    /// Open(null). ShowContent runs it once and then clears it.
    /// </summary>
    Action OnLoad;

    // ################################################################
    /// <summary>
    ///  ENABLE DISABLE
    /// </summary>
    public void OnEnable()
    {
        app.hudManager.interactionManager.DisableGestures();
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }
    public void OnDisable()
    {
        app.hudManager.interactionManager.EnableGestures();
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);        
    }
    public void BackButton()
    {
        // Back closes the pet detail panel first when it is open, and closes this list only
        // otherwise.
        if (app.hudManager.popUpsHandler.petPopup.gameObject.activeInHierarchy)
        {
            app.hudManager.popUpsHandler.petPopup.Close();
        }
        else if (gameObject.activeInHierarchy)
        {
            Close();
        }
    }


    // ################################################################
    /// <summary>
    ///  OPEN AND CLOSE
    /// </summary>
    public void Open()
    {
        Open(null);
    }
    public void Open(Action onLoad)
    {
        if(onLoad != null)
        {
            OnLoad = onLoad;
        }

        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

        FlowManager.SetScreen(FlowManager.screen.PetList);
        ShowLoading();
        app.hudManager.screenNavigationHandler.ResetLateralMenus(true);
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.pnlMain.Deactivate();
        app.hudManager.interactionManager.DisableAllTouches();
        gameObject.Activate();

        UserDB.GetPets((pets)=> 
        {
            app.StartCoroutine(UpdatePets(pets, ()=> 
            {
                ShowContent();
            }));
        });
    }

    /// <summary>
    /// Existing items are reused by index, and new ones are instantiated only for pets past the
    /// pooled count; items beyond pets.Count are left untouched. The coroutine yields one frame at
    /// a time until each SetupPet callback has counted in, so 4 pets wait for 4 callbacks, and an
    /// empty list finishes at once.
    /// </summary>
    public IEnumerator UpdatePets(List<DBData.Pet> pets, Action updateCB)
    {
        int countPets = 0;
        for (int i = 0; i < pets.Count; i++)
        {
            PetListItem petListItem;

            if (i < m_petList.Count)
            {
                petListItem = m_petList[i];
            }
            else
            {
                var newPet = Instantiate(m_petLisItemPrefab);
                newPet.transform.SetParent(m_scrollRect.content, false);
                newPet.Activate();

                petListItem = newPet.GetComponent<PetListItem>();
                m_petList.Add(petListItem);
            }

            petListItem.SetupPet(pets[i], ()=> {
                countPets++;
            });
        }

        while (countPets < pets.Count)
        {
            yield return null;
        }

        if(updateCB != null)
        {
            updateCB();
        }
    }

    public void UpdateBadge()
    {
        for (int i = 0; i < m_petList.Count; i++)
        {
            m_petList[i].CheckBadge();
        }
    }
    
    public void Close()
    {
        // Restores the previous flow screen, re-enables touches and the main options panel, then
        // calls NextStartupStep.
        FlowManager.BackPreviousScreen();

        gameObject.Deactivate();
        app.hudManager.interactionManager.EnableAllTouches();
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.pnlMain.Activate();

        SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);

        app.NextStartupStep();
    }

    void ShowLoading()
    {
        m_pnlContent.Deactivate();
        m_pnlLoading.Activate();
    }

    void ShowContent()
    {
        m_pnlContent.Activate();
        m_pnlLoading.Deactivate();

        if(OnLoad != null)
        {
            OnLoad();
            OnLoad = null;
        }
    }
}
