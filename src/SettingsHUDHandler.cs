/*
 * Runs the settings popup. Open blocks touches and shows the panel, then fills the name and
 * picture (when social info arrives), the user id, the version, the two sound toggles from
 * PlayerPrefs and the language selector. Close steps the flow back, restores touches and hides the
 * panel. OnEnable and OnDisable tie the back button and the overlay audio snapshot to the panel
 * being visible. The toggle and language handlers apply the control's current value; the sound
 * handlers also store it for the next Open.
 */
using DBData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsHUDHandler : MVCElement
    {
        public UserPictureHUD m_picture;
        public TextMeshProUGUI m_userName;
        public TextMeshProUGUI m_uid;
        public TextMeshProUGUI m_versionNumber;

        public Toggle m_sfxToggle;
        public Toggle m_musicToggle;

        public UISelectableText m_selectableText;
        
        public void BackButton()
        {
            // A back press while the panel is hidden would otherwise step the flow back a screen.
            if (gameObject.activeInHierarchy)
                Close();
        }
        public void OnEnable()
        {
            // This handler is added here and removed in OnDisable, so it holds back-button
            // priority only while the panel is enabled.
            app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
            SoundManager.instance.TransitionAudioSnapshots("Generic Overlay", SoundManager.instance.shortSnapshotTransitionTime);
            SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        }
        public void OnDisable()
        {
            app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
            SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
            SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        }
        public void Open()
        {
            FlowManager.SetScreen(FlowManager.screen.Settings); 

            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

            gameObject.Activate();

            app.hudManager.screenNavigationHandler.ResetLateralMenus(false);

            app.hudManager.interactionManager.DisableAllTouches();
            // The name and picture arrive in a callback, possibly after Open returns, so they can
            // show old values briefly.
            SocialManager.instance.GetSocialInfo(this.addAction<SocialInfo>(
                (socialnfo) =>
                {
                    m_userName.text = (socialnfo.DisplayName).EncodeGS();
                    m_picture.GetUserPicture(socialnfo);
                }));
            m_uid.text = GamesparksPlugin.Instance.UserID;
            // For example, version "1.2" shows as "1.2v".
            m_versionNumber.text = Application.version + "v";

            // A missing key reads as 1, so both toggles start on for a new install.
            m_sfxToggle.isOn = PlayerPrefs.GetInt("Settings_Sound", 1) == 1;
            m_musicToggle.isOn = PlayerPrefs.GetInt("Settings_Music", 1) == 1;

            // The list is rebuilt on every Open in GetAvailableLanguages order. Setup gets the
            // index of the current language's name, or -1 when that name isn't in the list.
            m_selectableText.Texts.Clear();
            foreach (Language lang in Localization.Instance.GetAvailableLanguages)
            {
                m_selectableText.Texts.Add(lang.Name);
            }
            m_selectableText.Setup(m_selectableText.Texts.IndexOf(Localization.Instance.GetCurrentLanguage.Name));
        }

        public void Close()
        {
            FlowManager.BackPreviousScreen();

            app.hudManager.interactionManager.EnableAllTouches();
            gameObject.Deactivate();
        }

        public void SetupMusic()
        {
            SoundManager sManager = SoundManager.instance;
            // isOn already holds the new state when this handler runs, so mute follows the toggle
            // as shown.
            if(m_musicToggle.isOn)
            {
                sManager.UnMuteMusic();
            }
            else
            {
                sManager.MuteMusic();
            }

            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
            
            // Stored as 1 or 0 under the key Open reads back.
            PlayerPrefs.SetInt("Settings_Music", m_musicToggle.isOn ? 1 : 0);
        }
        public void SetupSound() 
        {
            SoundManager sManager = SoundManager.instance;
            if (m_sfxToggle.isOn)
            {
                sManager.UnMuteSFX();
            }
            else
            {
                sManager.MuteSFX();
            }

            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
            PlayerPrefs.SetInt("Settings_Sound", m_sfxToggle.isOn ? 1 : 0);
        }
        public void SetupLanguage()
        {
            string languageTxt = m_selectableText.Selected;
            Localization lc = Localization.Instance;
            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
            // Maps the selected display name back to the first available language with that exact
            // name, then switches by its _id.
            lc.SwitchLanguage( lc.GetAvailableLanguages.Find( l => { return l.Name.Equals(languageTxt); } )._id ); 
        }

        public void Logout()
        {
            // Clears the last-login flag first; the GameSparks connection closes only in
            // Facebook's logout callback.
            PlayerPrefs.SetInt("AccountLogin_LastLogin", 0); 
            FacebookPlugin.Instance.Logout(
                ()=>
                {
                    GamesparksPlugin.Instance.CloseConnection();
                });
            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        }
        public void Restore()
        {
            SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        }
    }
