/*
 * Offers to cover a shortage of Cash or Keys by paying Gems. Open turns the missing amount into a
 * gem price, using a rate per resource read from the server "IAI" JSON and cached. The price is
 * shown in red when the player cannot afford it. Open also stores a purchase action that logs a
 * Firebase spend event and passes the gem price to the caller's callback. Purchse checks the gem
 * balance again, removes the gems, closes the popup and then runs that action; without enough gems
 * it hands over to the store's out-of-gems popup. Touches stay disabled while the popup is open,
 * and the back button closes it.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using DBData;

public class ContextualOfferHUD : MVCElement
{
    public TextMeshProUGUI m_titleText;
    public TextMeshProUGUI m_priceText;

    /// <summary>
    /// Filled on first use by GetConversionRate and never cleared, so a rate read once is reused
    /// for the rest of this object's life.
    /// </summary>
    private Dictionary<UserResources, double> m_conversionRates = new Dictionary<UserResources, double>();

    private DisposableAction m_purchaseAction;

    private int m_gemsPrice;

    public delegate void OnPopupClosed();
    public OnPopupClosed OnPopupClosedEvent;

    /// <summary>
    /// Blocks repeated Purchse taps until CloseWithoutEvent re-arms it.
    /// </summary>
    bool canTouch = true;

    public void OnEnable()
    {
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }

    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }

    public void BackButton()
    {
        if (gameObject.activeInHierarchy)
        {
            Close();
        }
    }

    /// <summary>
    /// For any resource other than Cash or Keys the rate is 0 and the popup is not activated,
    /// although the screen, title and open sound are still set.
    /// </summary>
    public void Open(double price, UserResources resource, DisposableAction<int> purchaseCB)
    {
        FlowManager.SetScreen(FlowManager.screen.ContextualOffer);

        m_titleText.text = string.Format(Localization.Instance.GetText("store_outOf"), Localization.Instance.GetText(resource.LocalizationKey()));
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");

        double conversionRate = GetConversionRate(resource);
        if (conversionRate > 0)
        {
            app.hudManager.interactionManager.DisableAllTouches();
            gameObject.Activate();

            // Rounded up to whole gems: a rate of 0.05 and a price of 130 give 6.5, shown as 7.
            m_gemsPrice = (int)Math.Ceiling(conversionRate * price);
            m_purchaseAction = this.addAction(() => 
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(
                    Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems"),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, (long)m_gemsPrice),
                    new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, resource.ToString())
                );

                purchaseCB.Run(m_gemsPrice);
            });

            m_priceText.text = NumberFormatter.ToFormattedString(m_gemsPrice);
            // Only the price colour depends on this check; Purchse checks affordability again
            // before spending.
            InventoryManager.instance.CanBuy(UserResources.Gems, m_gemsPrice, this.addAction<bool>((canBuy) =>
           {
               if (canBuy)
               {
                   m_priceText.color = Color.white;
               }
               else
               {
                   m_priceText.color = Color.red;
               }
           }));
        }
    }

    public void Purchse()
    {
        if (canTouch)
        {
            canTouch = false;
            InventoryManager.instance.CanBuy(DBData.UserResources.Gems, m_gemsPrice, this.addAction<bool>((canBuy) =>
            {
                if (canBuy)
                {
                    InventoryManager.instance.RemoveResource(UserResources.Gems, m_gemsPrice, this.addAction((Dictionary<UserResources, double> usrResources) =>
                    {
                        // Close runs before the purchase action, and Close invokes and then clears
                        // OnPopupClosedEvent.
                        Close();
                        m_purchaseAction.Run();
                    }));
                }
                else
                {
                    // The event is not fired here; it runs only when the out-of-gems popup closes,
                    // and it is not cleared on this path.
                    CloseWithoutEvent();
                    app.hudManager.popUpsHandler.storePopup.OpenOutOfGems(() => 
                    {
                        if (OnPopupClosedEvent != null)
                        {
                            OnPopupClosedEvent.Invoke();
                        }
                    } );
                }
            }));
        }
    }

    /// <summary>
    /// The rate is the configured item's price divided by its value, so multiplying a resource
    /// amount by it gives the gem price: a price of 100 and a value of 2000 give 0.05.
    /// </summary>
    private double GetConversionRate(UserResources resource)
    {
        switch (resource)
        {
            case UserResources.Cash:
                if (!m_conversionRates.ContainsKey(UserResources.Cash))
                {
                    JSONObject iai = app.serverJsonManager.GetJSONObject("IAI");
                    JSONObject coin = iai.GetField("kingboom_g_coins_1");

                    m_conversionRates[UserResources.Cash] = coin.GetField("price").n / coin.GetField("value").n; 
                }
                return m_conversionRates[UserResources.Cash];
            case UserResources.Keys:
                if (!m_conversionRates.ContainsKey(UserResources.Keys))
                {
                    JSONObject iai = app.serverJsonManager.GetJSONObject("IAI");
                    JSONObject key = iai.GetField("kingboom_g_keys_1");

                    m_conversionRates[UserResources.Keys] = key.GetField("price").n / key.GetField("value").n;
                }
                return m_conversionRates[UserResources.Keys];
            default:
                return 0;
        }
    }


    /// <summary>
    /// Undoes Open's screen, touch and visibility changes and re-arms canTouch, without firing
    /// OnPopupClosedEvent.
    /// </summary>
    private void CloseWithoutEvent()
    {
        FlowManager.BackPreviousScreen();
        app.hudManager.interactionManager.EnableAllTouches();
        gameObject.Deactivate();
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        canTouch = true;
    }

    /// <summary>
    /// The listener is invoked once and then cleared, so it has to be set again for every opening.
    /// </summary>
    public void Close()
    {
        CloseWithoutEvent();
        if (OnPopupClosedEvent != null)
        {
            OnPopupClosedEvent();
            OnPopupClosedEvent = null;
        }
    }
}
