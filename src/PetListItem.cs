/*
 * Renders one entry in the pet list. SetupPet stores the pet and sets its name and level. An
 * inventory callback then picks the locked layout (unlock island or unlock prompt) or the owned
 * layout (level, plus a notification when all next-level tokens are available). CheckBadge sets
 * the frame colors, and the card image load reports completion through setupCB, which the list's
 * coroutine counts. OpenPanel opens the detail popup only when the unlock island text is not
 * showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DBData;

public class PetListItem : MVCElement
{
    // Pet information
    DBData.Pet m_pet;

    public TextMeshProUGUI m_petName;
    public TextMeshProUGUI m_petLevel;
    public TextMeshProUGUI m_unlockInfo;
    public TextMeshProUGUI m_unlockNow;
    public Image m_petImage;
    public Image m_frame;
    public Image m_levelFrame;
    public Image m_titleBox;
    public GameObject m_equippedBadge;
    public GameObject m_notificationIcon;

    public void SetupPet(DBData.Pet pet, Action setupCB)
    {
        m_pet = pet;
        m_petName.text = Localization.Instance.GetText("pet_" + m_pet.PetType.ToString());
        m_petLevel.text = m_pet.Level.ToString();

        InventoryManager.instance.GetResources(DActionExtension.addAction<Dictionary<DBData.UserResources, double>>(this, (usrResources) =>
        {
            // The Pets JSON is parsed on each callback here; as in the detail panel, the next
            // level's requirements sit at Level + 1.
            JSONObject serverPetsJson = JSONObject.Create(app.serverJsonManager.GetJSONString("Pets"));
            var petJObject = serverPetsJson.GetField(pet.PetType.ToString());
            var requeriments = JMng._JMng.GetListOfIntList("Price", petJObject);
            var index = pet.Level + 1;

            // if is pet is not unlocked
            if (m_pet.Level <= 0)
            {
                //hide level text container
                m_petLevel.transform.parent.gameObject.Deactivate();

                //set unlock island
                m_unlockInfo.text = string.Format(Localization.Instance.GetText("pet_unlockedIsland"), app.controller.petController.GetPetUnlockIsland(pet.PetType)+1);
                
                //prompt to unlock pet
                m_unlockNow.text = Localization.Instance.GetText("pet_unlockable");

                // The island shown above is the controller's value plus one. When the controller
                // says the pet can be unlocked now, the prompt and notification replace the island
                // text; otherwise only the island text shows.
                var showNotification = app.controller.petController.CheckUnlockPet(m_pet.PetType);
                m_notificationIcon.SetActive(showNotification);
                m_unlockNow.gameObject.SetActive(showNotification);
                m_unlockInfo.gameObject.SetActive(!showNotification);
            }
            else
            {
                // The range check runs first, so a pet at its last level never indexes past the
                // Price list. For example, with 5 entries a level 4 pet gets no notification.
                if (index < requeriments.Count && usrResources[pet.PetType.GetToken(TokenType.Bronze)] >= requeriments[index][0] &&
                usrResources[pet.PetType.GetToken(TokenType.Silver)] >= requeriments[index][1] &&
                usrResources[pet.PetType.GetToken(TokenType.Gold)] >= requeriments[index][2])
                {
                    m_notificationIcon.Activate();
                }
                else
                {
                    m_notificationIcon.Deactivate();
                }

                //show level
                m_petLevel.transform.parent.gameObject.Activate();

                //hide unlock texts
                m_unlockNow.gameObject.Deactivate();
                m_unlockInfo.gameObject.Deactivate();
            }
        }), true, true);

        // CheckBadge and SetPetImage run right away without waiting for the inventory callback, so
        // setupCB tracks only the image load.
        CheckBadge();

        SetPetImage(setupCB);
    }

    /// <summary>
    /// Pets at level 0 or below use the _Locked card image variant. imageCB is handed to the asset
    /// load as its completion, which is what the list's counter waits for.
    /// </summary>
    void SetPetImage(Action imageCB)
    {
        var petName = "PetCard_" + m_pet.PetType.ToString();

        if (m_pet.Level <= 0)
            petName = "PetCard_" + m_pet.PetType.ToString() + "_Locked";

        AssetsManager.instance.AssignImage(m_petImage, "cardimages", petName, imageCB);
    }

    /// <summary>
    /// The equipped badge shows only for a pet that is both unlocked and the user's active pet. One
    /// color is applied to the frame, the level frame and the title box together.
    /// </summary>
    public void CheckBadge()
    {
        var isUnlocked = (m_pet.Level > 0) ;
        var isActive = app.model.UserModel.activePet == m_pet.PetType;

        var frameColor = new Color(1,1,1);
        m_equippedBadge.SetActive(isUnlocked && isActive);

        if (isUnlocked)
        {
            if (isActive)
            {
                // Gold
                frameColor = new Color(1, 0.97f, 0.82f);
            }
            else
            {
                // Normal
                frameColor = new Color(0.91f, 0.7f, 0.58f);
            }
        }
        else
        {
            // Locked
            frameColor = new Color(0.65f, 0.65f, 0.65f);
        }

        m_frame.color = frameColor;
        m_levelFrame.color = frameColor;
        m_titleBox.color = frameColor;
    }

    public void OpenPanel()
    {
        // Once setup has run, a visible unlock island text means a locked pet that cannot be
        // unlocked yet, so taps are ignored. A locked pet showing the unlock prompt still opens
        // the detail panel.
        if(!m_unlockInfo.isActiveAndEnabled)
        {
            app.hudManager.popUpsHandler.petPopup.OpenPanel(m_pet);
        }
    }
}
