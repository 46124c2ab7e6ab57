/*
 * Fills the item slots of a bundle offer display from a ShopData.BundleItem, using the same
 * per-slot rules as the shop bundle card but with no price, timer or purchase handling. Titles are
 * localized once during Setup and are not refreshed on a language switch.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class BundleOfferView : MVCElement {
	/// <summary>
	/// Slot i shows bundle entry i; the parallel arrays are indexed with the same i.
	/// </summary>
	public List<GameObjectArray> m_items;
	public TextMeshProUGUI[] m_title;
	public TextMeshProUGUI[] m_valueItems;
	public Image[] m_spriteItems;

	private ShopData.BundleItem m_bundleItem;

	private ShopData.BundleItem BundleItem {
		get { return m_bundleItem; }
	}

	public void Setup(ShopData.BundleItem bundleItem) {
		
		m_bundleItem = bundleItem;

		// A slot with no matching entry, or whose entry fails to load, has all its objects hidden.
		for (int i = 0; i < m_items.Count; ++i) {
			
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
					// Item titles always use the item ID as the key here, including resource
					// items.
					m_title[i].text = Localization.Instance.GetText(item.ID);
					ResourceImgColor resourceColor = app.inGameObjectReferences.GetResourceImageColor(resource);
					
					// The amount is prefixed with a plain "x".
					m_valueItems[i].text = "x" + (NumberFormatter.ToFormattedString(value));

					if (app.inGameObjectReferences.bundleImages.Exists(bi => bi.bundleId.Equals(item.ID)))
					{
						m_spriteItems[i].sprite = app.inGameObjectReferences.bundleImages.Find(bi => bi.bundleId.Equals(item.ID)).image;
					}
					else {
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
	}
}
