/*
 * Shows a server-defined contextual popup: either an info popup with a single confirmation button,
 * or a bundle offer with purchase and close buttons. Setup fills the texts and then the artwork,
 * using a downloaded image when one is named, otherwise a bundle card for Bundle-type popups. It
 * then picks the layout from the popup's runtime type. For bundles, m_content stays hidden until
 * SetFullPrice has a price to show, which for store products arrives asynchronously, and only then
 * calls Open. Confirming runs the popup's own ExecuteEvent with Close as its callback, and a
 * countdown that reaches zero blocks this through CanExecute. OnEnable and OnDisable register the
 * back button and switch the audio snapshot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;
using DBData;
using GameSparks.Api.Messages;

public class ContextualPopupHUDHandler : MVCElement
{
    #region Fields/Properties

    [SerializeField]
    TextMeshProUGUI m_title;
    [SerializeField]
    TextMeshProUGUI m_title2;
    [SerializeField]
    TextMeshProUGUI m_subTitle;
    [SerializeField]
    Image           m_mainImage;
    [SerializeField]
    TextMeshProUGUI m_description;

    [SerializeField]
    GameObject m_closeButton;
    [SerializeField]
    TextMeshProUGUI m_closeButtonText;

    [SerializeField]
    GameObject m_confirmationButton;
    [SerializeField]
    TextMeshProUGUI m_confirmationButtonText;

    [SerializeField]
    GameObject m_purchaseButton;
    [SerializeField]
    TextMeshProUGUI m_purchaseButtonText;
    [SerializeField]
    TextMeshProUGUI m_originalPriceText;
    [SerializeField]
    GameObject m_purchaseButtonImage;

    [SerializeField]
    GameObject m_pnlShopBundle;
    [SerializeField]
    BundleOfferView m_itemShopBundleIAI;
    [SerializeField]
    BundleOfferView m_itemShopBundleIAP;

    [SerializeField]
    GameObject m_normalParticles;
    [SerializeField]
    GameObject m_urgentParticles;
    [SerializeField]
    GameObject m_urgentText;

    [SerializeField]
    GameObject m_content;

    /// <summary>
    /// Fetched from this same GameObject in StartTimer.
    /// </summary>
    TimerRoutine m_timer;
    private System.Action OnClose;

    private IPopup CurrentPopup;

    /// <summary>
    /// Reset to true by every Setup and set to false by the countdown once time runs out.
    /// </summary>
    bool CanExecute = true;


    #endregion

    #region BackButtonAction

    public void OnEnable()
    {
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

    public void BackButton()
    {
        if (gameObject.activeInHierarchy)
        {
            Close();
        }
    }

    #endregion

    #region Main Handling methods

    public void Setup(IPopup popupData, System.Action closeCB = null)
    {
        FlowManager.SetScreen(FlowManager.screen.ContextualPopup);
        // A null callback clears the previous OnClose, so no callback from an earlier popup runs.
        OnClose = closeCB;
        app.controller.shopController.CountUpGemsCoins();

        CurrentPopup = popupData;
        CanExecute = true;

        gameObject.Activate();
        m_title.text = Localization.Instance.GetText(CurrentPopup.Title);
        m_title2.text = Localization.Instance.GetText(CurrentPopup.Title);
        m_description.text = Localization.Instance.GetText(CurrentPopup.Description);

        if (CurrentPopup.ShowTimer)
        {
            StartTimer();
        }
        else
        {
            // Without a timer, a missing subtitle leaves the field empty instead of looking up a
            // key.
            m_subTitle.text = (string.IsNullOrEmpty(CurrentPopup.SubTitle)) ? string.Empty : Localization.Instance.GetText(CurrentPopup.SubTitle);
        }

        // A named image takes precedence over a bundle card: the bundle panel is hidden and
        // emptied, and the image is downloaded under its name with quotes stripped, encoded and
        // given ".png".
        if (!string.IsNullOrEmpty(CurrentPopup.Image))
        {
            m_pnlShopBundle.Deactivate();
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // the loop and every child is visited.
            for (int i=0; i < m_pnlShopBundle.transform.childCount; i ++)
            {
                Destroy(m_pnlShopBundle.transform.GetChild(i).gameObject);
            }
            m_mainImage.gameObject.Activate();
            AssetsManager.instance.AssignDownloadImage(m_mainImage, CurrentPopup.Image.Replace("\"", string.Empty).EncodeGS() + ".png");
        }
        else
        {
            m_mainImage.gameObject.Deactivate();

            // With no image, only Bundle-type popups get a bundle card; other types show neither.
            if(CurrentPopup.PopupType == PopupTypes.Bundle)
            {
                SetBundleItem();
            }
        }

        if (CurrentPopup is InfoPopup)
        {
            SetInfoPopup();

            Open();
        }
        else if (CurrentPopup is BundlePopup)
        {
            SetBundlePopup();
            // Open is passed as the callback, so the content appears only after a price has been
            // written; if no store product matches the item, Open is not called.
            SetFullPrice(Open);
        }

        // Close re-enables the gestures turned off here.
        app.hudManager.interactionManager.DisableGestures();
    }

    void SetBundleItem()
    {
        m_pnlShopBundle.Activate();
        for (int i = 0; i < m_pnlShopBundle.transform.childCount; i++)
        {
            Destroy(m_pnlShopBundle.transform.GetChild(i).gameObject);
        }
        ShopData.BundleItem bundleItem = ShopData.BundleItem.Load((CurrentPopup as BundlePopup).popupPromotion.OfferID);
        // IAP items use the IAP card template, and every other kind uses the IAI template.
        var bundleView = Instantiate((bundleItem.Kind == ShopData.ItemKind.IAP) ? m_itemShopBundleIAP.gameObject : m_itemShopBundleIAI.gameObject);
        bundleView.transform.SetParent(m_pnlShopBundle.transform);
        bundleView.transform.localScale = Vector3.one;
        bundleView.transform.localPosition = Vector3.zero;
        bundleView.GetComponent<BundleOfferView>().Setup(bundleItem);
    }

    /// <summary>
    /// Writes the discounted price and the pre-discount price, recovered as price / (1 - Discount)
    /// and rounded to 2 decimals. Store products are looked up by id and shown with a currency
    /// symbol and no gem icon; IAI items use the game's number format and show the gem icon.
    /// </summary>
    void SetFullPrice(System.Action priceCB)
    {
        ShopData.BundleItem bundleItem = ShopData.BundleItem.Load((CurrentPopup as BundlePopup).OfferID);
        if (bundleItem.Kind == ShopData.ItemKind.IAP)
        {
            InAppPlugin.Instance.GetProducts(products =>
            {
                decimal realPrice = new decimal(0);
                double finalPrice = 0;
                double originalPrice = 0;
                for (int i = 0; i < products.Length; i++)
                {
                    if (products[i].definition.id == bundleItem.Id)
                    {
                        realPrice = products[i].metadata.localizedPrice;
                        // Discount is a fraction: a localized price of 4.99 with Discount 0.5
                        // gives 4.99 / 0.5 = 9.98.
                        originalPrice = Math.Round(decimal.ToDouble(products[i].metadata.localizedPrice) / (1 - bundleItem.Discount), 2);
                        finalPrice = Math.Round(decimal.ToDouble(products[i].metadata.localizedPrice), 2);

                        string priceSign = CurrencyCode.GetSymbol(products[i].metadata.isoCurrencyCode);
                        m_purchaseButtonText.text = priceSign + finalPrice.ToString();
                        m_originalPriceText.text = priceSign + originalPrice.ToString();
                        m_purchaseButtonImage.Deactivate();

                        priceCB.Invoke();
                        // Stops at the first product whose id matches.
                        break;
                    }
                }
            });
        }
        else if (bundleItem.Kind == ShopData.ItemKind.IAI)
        {
            double originalPrice = Math.Round(bundleItem.Price / (1 - bundleItem.Discount), 2);
            double finalPrice = Math.Round(bundleItem.Price, 2);
            m_purchaseButtonText.text = NumberFormatter.ToFormattedString(finalPrice);
            m_originalPriceText.text = NumberFormatter.ToFormattedString(originalPrice);
            m_purchaseButtonImage.gameObject.Activate();

            priceCB.Invoke();
        }
    }

    /// <summary>
    /// The countdown is computed once from EndTime minus the current UTC time and then reduced by
    /// each tick's elapsed time, not re-read from the clock. For example, 1 day 2:03:04 left shows
    /// as "1d 02h 03m 04s", in red when the controller marks the popup urgent.
    /// </summary>
    public void StartTimer()
    {
        TimeSpan timeRemaining = CurrentPopup.EndTime - DateTime.UtcNow;
        var dateText = string.Format("{0:D1}d {1:D2}h {2:D2}m {3:D2}s", timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
        bool isUrgent = app.controller.contextualPopupController.CheckIfUrgent(CurrentPopup);
        string subTitleText = (isUrgent) ? string.Format("<color=#FF0000FF>{0}</color>", dateText) : dateText;
        string localizedSubtitle = string.Format(Localization.Instance.GetText("store_popup_offer_timer"), subTitleText);
        m_subTitle.text = localizedSubtitle;

        float totalElapsed = 0;
        m_timer = GetComponent<TimerRoutine>();
        m_timer.StartTimer(1f, (elapsed) => {
            totalElapsed += elapsed;
            timeRemaining -= new TimeSpan(0, 0, 0, 0, (int)(elapsed * 1000));
            dateText = string.Format("{0:D1}d {1:D2}h {2:D2}m {3:D2}s", timeRemaining.Days, timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
            subTitleText = (isUrgent) ? string.Format("<color=#FF0000FF>{0}</color>", dateText) : dateText;
            localizedSubtitle = string.Format(Localization.Instance.GetText("store_popup_offer_timer"), subTitleText);
            m_subTitle.text = localizedSubtitle;

            // Expiry only blocks ExecutePopupEvent; the popup stays open and the timer keeps
            // running.
            if(timeRemaining.TotalSeconds <= 0)
            {
                CanExecute = false;
            }
        });
    }

    #endregion

    #region Set Popups
    /// <summary>
    /// An info popup shows only the confirmation button.
    /// </summary>
    void SetInfoPopup()
    {
        m_urgentText.Deactivate();
        m_closeButton.Deactivate();
        m_purchaseButton.Deactivate();
        m_confirmationButton.Activate();
    }

    /// <summary>
    /// A bundle popup shows close and purchase buttons, and urgency chooses between the two
    /// particle sets and shows the urgent label.
    /// </summary>
    void SetBundlePopup()
    {
        m_closeButton.Activate();
        m_purchaseButton.Activate();
        m_confirmationButton.Deactivate();
        m_closeButtonText.text = Localization.Instance.GetText("store_popup_close");

        bool isUrgent = app.controller.contextualPopupController.CheckIfUrgent(CurrentPopup);
        m_normalParticles.SetActive(!isUrgent);
        m_urgentParticles.SetActive(isUrgent);
        m_urgentText.SetActive(isUrgent);
    }
    #endregion

    #region Popup buttons actions
    public void ExecutePopupEvent()
    {
        // Taps after the countdown expires do nothing.
        if (CanExecute)
        {
            // The popup's event receives Close as its completion callback.
            CurrentPopup.ExecuteEvent(Close);
        }
    }

    public void Open()
    {
        m_content.Activate();
    }

    /// <summary>
    /// OnClose runs last, after gestures and the previous screen have been restored.
    /// </summary>
    public void Close()
    {
        gameObject.Deactivate();
        m_content.Deactivate();
        app.hudManager.interactionManager.EnableGestures();
        FlowManager.BackPreviousScreen();
        if (OnClose != null) OnClose();
    }
    #endregion
}
