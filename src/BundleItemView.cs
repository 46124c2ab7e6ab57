/*
 * Fills a shop bundle card from a ShopData.BundleItem and runs its purchase flow. Setup shows one
 * slot per bundle entry and sets each slot's amount and sprite. It then subscribes to language
 * switches and fills the price texts, taking them from store product metadata for IAP bundles and
 * from the bundle's own Price for IAI bundles. Last, it calls OnLanguageSwitch to write the
 * localized texts. SetupTimer optionally adds a countdown. OpenConfirmation checks the gem balance
 * before opening the confirmation popup, which is handed BuyProduct to run; OnDisable drops the
 * subscription and stops any timer.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class BundleItemView : MVCElement
{
	public TextMeshProUGUI m_titleText;
	public TextMeshProUGUI m_descriptionText;
	/// <summary>
	/// Each entry holds the objects of one slot. Slot i shows bundle entry i, and m_title,
	/// m_valueItems and m_spriteItems are read with the same index for every slot that gets filled.
	/// </summary>
	public List<GameObjectArray> m_items;
	public TextMeshProUGUI[] m_title;
	public TextMeshProUGUI[] m_valueItems;
	public TextMeshProUGUI m_dailyOfferTime;
	public Image[] m_spriteItems;
	public TextMeshProUGUI m_priceText;
	public TextMeshProUGUI m_fullPriceText;

	private ShopData.BundleItem m_bundleItem;
	private TimerRoutine m_timerRoutine;

	public ShopData.BundleItem BundleItem
	{
		get { return m_bundleItem; }
	}

	public void Setup(ShopData.BundleItem bundleItem)
	{
		// Hidden on every Setup and shown again only by SetupTimer, so SetupTimer must run after
		// Setup for a timed offer.
		m_dailyOfferTime.gameObject.Deactivate();
		m_bundleItem = bundleItem;

		// A slot is hidden when it has no matching entry or its entry fails to load; with 3 slots
		// and 2 entries, slot 2 is hidden.
		for (int i = 0; i < m_items.Count; ++i)
		{
			if (i < BundleItem.Items.Count)
			{
				for (int j = 0; j < m_items[i].gameObjects.Length; j++)
				{
					m_items[i].gameObjects[j].Activate();
				}

				DBData.UserResources resource = DBData.UserResources.Cash;
				double value = 0;
				ShopData.ShopItem item = ShopData.ShopItem.LoadItem(BundleItem.Items[i]);
				if (item != null)
				{
					resource = item.ValueResource;
					value = item.Value;
					var resourceColor = app.inGameObjectReferences.GetResourceImageColor(resource);
					// This is set once per loaded entry, so the title material ends up following
					// the last loaded entry's resource.
					m_titleText.fontMaterial = resourceColor.titleMaterial;

					m_valueItems[i].text = string.Format("<size=-8>x</size>{0}", (NumberFormatter.ToFormattedString(value)));

					// An image registered under the item's ID takes priority over the generic
					// resource sprite.
					if (app.inGameObjectReferences.bundleImages.Exists(bi => bi.bundleId.Equals(item.ID)))
					{
						m_spriteItems[i].sprite = app.inGameObjectReferences.bundleImages.Find(bi => bi.bundleId.Equals(item.ID)).image;
					}
					else
					{
						m_spriteItems[i].sprite = resourceColor.sprite;
					}
				}
				else
				{
					for (int j = 0; j < m_items[i].gameObjects.Length; j++)
					{
						m_items[i].gameObjects[j].Deactivate();
					}
				}
			}
			else
			{
				for (int j = 0; j < m_items[i].gameObjects.Length; j++)
				{
					m_items[i].gameObjects[j].Deactivate();
				}
			}
		}

		// Removing before adding keeps repeated Setup calls from subscribing the handler twice.
		Localization.Instance.OnLanguageSwitchEvent -= OnLanguageSwitch;
		Localization.Instance.OnLanguageSwitchEvent += OnLanguageSwitch;

		if (BundleItem.Kind == ShopData.ItemKind.IAP)
		{
			// Prices arrive in a callback. If no product id equals the bundle Id, both price texts
			// keep their previous content.
			InAppPlugin.Instance.GetProducts(products =>
			{
				decimal actualPrice = 0m;
				double fullPrice = 0;

				for (int i = 0; i < products.Length; ++i)
				{
					if (products[i].definition.id == BundleItem.Id)
					{
						actualPrice = products[i].metadata.localizedPrice;

						m_priceText.text = products[i].metadata.localizedPriceString;

						// The undiscounted price is rebuilt from the store price: 4.99 with
						// Discount 0.5 gives 4.99 / 0.5 = 9.98, rounded to 2 places.
						fullPrice = Math.Round(Decimal.ToDouble(products[i].metadata.localizedPrice) / (1.0 - BundleItem.Discount), 2);

						string moneySymbol = CurrencyCode.GetSymbol(products[i].metadata.isoCurrencyCode);

						// fullPrice is a double appended with default number formatting, not the
						// store's localized price format.
						m_fullPriceText.text = moneySymbol + fullPrice;
						break;
					}
				}
			});
		}
		else if (BundleItem.Kind == ShopData.ItemKind.IAI)
		{
			m_priceText.text = NumberFormatter.ToFormattedString(BundleItem.Price);

			// Same rebuild as the IAP branch, applied to the in-game Price.
			double fullPrice = Math.Round(BundleItem.Price / (1.0 - BundleItem.Discount), 2);
			m_fullPriceText.text = NumberFormatter.ToFormattedString(fullPrice);
		}

		// Runs after m_bundleItem is stored, so the texts describe the new bundle.
		OnLanguageSwitch();
	}

	public void SetupTimer(DateTime endtime)
	{
		m_dailyOfferTime.gameObject.Activate();

		// Measured once against UTC; after this the remaining time only shrinks by the elapsed
		// values the timer reports.
		TimeSpan timeRemaining = endtime - DateTime.UtcNow;

		m_dailyOfferTime.text = 
			string.Format(
					"{0:D1} Days, {1:D2} Hours, {2:D2} Minutes, {3:D2} Seconds",
					timeRemaining.Days,
					timeRemaining.Hours,
					timeRemaining.Minutes,
					timeRemaining.Seconds);

		float totalElapsed = 0;
		// Each tick subtracts the reported elapsed time in whole milliseconds and redraws the
		// text; once the remaining time reaches zero, the whole card is deactivated.
		m_timerRoutine = TimerRoutine.CreateTimer(gameObject, 1.0f, delegate (float elapsed)
		{
			totalElapsed += elapsed;
			timeRemaining -= new TimeSpan(0, 0, 0, 0, (int)(elapsed * 1000));

			m_dailyOfferTime.text =
			string.Format(
				"{0:D1} Days, {1:D2} Hours, {2:D2} Minutes, {3:D2} Seconds",
				timeRemaining.Days,
				timeRemaining.Hours,
				timeRemaining.Minutes,
				timeRemaining.Seconds);

			if (timeRemaining.TotalSeconds <= 0)
			{
				gameObject.Deactivate();
			}
		});
	}

	public void OpenConfirmation()
	{
		// Affordability is checked in gems against the bundle Price. When it passes, BuyProduct is
		// given to the confirmation popup as the action to run on confirm.
		InventoryManager.instance.CanBuy(DBData.UserResources.Gems, BundleItem.Price, this.addAction<bool>((canBuy)=> {
			if (canBuy)
			{
				app.hudManager.popUpsHandler.storePopup.OpenConfirmation(BundleItem, BuyProduct);
			}
			else
			{
				app.hudManager.popUpsHandler.storePopup.OpenOutOfGems();
			}
		}));
	}

	public virtual void BuyProduct()
	{
		// Sent as a BUNDLE purchase. On success the popup plays its effect and the HUD totals
		// refresh; a failure changes nothing here.
		app.controller.shopController.BuyProduct(ShopData.ItemKind.BUNDLE, BundleItem.Id, (isSuccess) =>
		{
			if (isSuccess)
			{
				app.hudManager.popUpsHandler.storePopup.m_confirmationPopup.SetupToShowFX(BundleItem);
				app.hudManager.upperHUDHandler.UpdateMainTexts();
				app.controller.shopController.CountUpGemsCoins();
			}
		});
	}

	public void OnLanguageSwitch()
	{
		// The bundle's own texts use its Id as the key and the Id plus "_d" as the description
		// key.
		m_titleText.text = Localization.Instance.GetText(BundleItem.Id);
		m_descriptionText.text = Localization.Instance.GetText(BundleItem.Id + "_d");
		for (int i = 0; i < m_items.Count; ++i)
		{
			if (i < BundleItem.Items.Count)
			{
				ShopData.ShopItem item = ShopData.ShopItem.LoadItem(BundleItem.Items[i]);
				if (item != null)
				{
					// Resource items are titled by their resource's localization key and other
					// items by their ID. Slots whose item fails to load keep their old title.
					if (item.Type == ShopData.ItemKind.RESOURCE)
					{
						m_title[i].text = Localization.Instance.GetText(ExtensionScriptData.LocalizationKey(item.ValueResource));
					}
					else
					{
						m_title[i].text = Localization.Instance.GetText(item.ID);
					}
				}
			}
		}
	}

	public void OnDisable()
	{
		// Undoes the subscription made in Setup, so a disabled card no longer reacts to language
		// switches.
		Localization.Instance.OnLanguageSwitchEvent -= this.OnLanguageSwitch;
		if (m_timerRoutine != null)
		{
			m_timerRoutine.StopTimer();
		}
	}
}
