/*
 * Shows a rate prompt at most until the player accepts. Open shows or hides the star graphic from
 * the server's RateStars flag. If the asked key is already set, it calls the close callback at
 * once and returns; otherwise it blocks touches and shows the popup. Only RateUs writes the key,
 * so Cancel leaves later prompts possible. Both buttons end in Close, which restores touches and
 * runs the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class RateUsHUDHandler : MVCElement
{

	public GameObject m_stars;

	System.Action OnClose;

	//rateUsAskedKey  check PlayerPrefs so the Rate Us is only in screen once.
	string rateUsAskedKey = "RateUs_Asked";


	public void Open(System.Action closeCB = null)
	{
		bool showStars = false;

		if(app.serverJsonManager.HasField("RateStars"))
		{
			showStars = app.serverJsonManager.GetBoolField("RateStars");
		}

		m_stars.SetActive(showStars);

		FlowManager.SetScreen(FlowManager.screen.RateUs);

		if(PlayerPrefs.GetInt(rateUsAskedKey, 0) != 0) { if(closeCB != null) closeCB(); return; }
		
		app.hudManager.interactionManager.DisableAllTouches();

		FirebaseAnalytics.LogEvent("RateUs_Offered");
		
		SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
		gameObject.Activate();

		// A null closeCB leaves any earlier OnClose in place, so Close may still run that earlier
		// callback.
		if(closeCB != null) OnClose = closeCB;
    }

	public void Cancel()
	{
		FlowManager.BackPreviousScreen();

		FirebaseAnalytics.LogEvent("RateUs_Closed");
		Close();
	}
	
	
	public void RateUs()
	{
		Application.OpenURL( Constants.StoreLink);
		PlayerPrefs.SetInt(rateUsAskedKey, 1);

		FirebaseAnalytics.LogEvent("RateUs_Accepted");
		Close();
	}

    

	private void Close()
	{

		app.hudManager.interactionManager.EnableAllTouches();
		
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        gameObject.Deactivate();

        if (OnClose != null)
            OnClose();
	}
}
