/*
 * Base view for a shop item card, shared by store cards and the confirmation popup. Setup stores
 * the item and takes the title material and default sprite from the item's value resource. A
 * bundle image whose bundleId equals the item ID replaces that sprite. It then sizes the image and
 * writes the quantity text, with a separate bonus-free quantity when there is a bonus. Title,
 * description and banner come from OnLanguageSwitch, which also runs on every language switch
 * until the object is destroyed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopItemView: MVCElement
{
    public TextMeshProUGUI m_titleText;
    public TextMeshProUGUI m_descriptionText;
    public TextMeshProUGUI m_quantityText;
    public Image m_itemImage;
    public TextMeshProUGUI m_bannerText;
    public GameObject m_bannerObject;
    public TextMeshProUGUI m_quantityNoBonusText;

    ShopData.ShopItem m_shopItem;
    public ShopData.ShopItem ShopItem
    {
        get { return m_shopItem; }
    }


    InventoryManager m_inventoryManager { get { return InventoryManager.instance; } }

    public virtual void Setup(ShopData.ShopItem shopItem)
    {
        m_shopItem = shopItem;

        MVCApplication app = MVCApplication.instance;

        ResourceImgColor resourceColor = app.inGameObjectReferences.GetResourceImageColor(ShopItem.ValueResource);

        m_titleText.fontMaterial = resourceColor.titleMaterial;
        
        // Exists and Find use the same ID match, so Find only runs when a match is there.
        if (app.inGameObjectReferences.bundleImages.Exists(
            (bi) =>
            {
                return bi.bundleId.Equals(ShopItem.ID);
            }))
        {
            m_itemImage.sprite = app.inGameObjectReferences.bundleImages.Find((bi) =>
            {
                return bi.bundleId.Equals(ShopItem.ID);
            }).image;
            
        }
        else
        {
            m_itemImage.sprite = resourceColor.sprite;
        }
        // Converts the sprite's pixel pivot into a normalized rect pivot. For example, a 200x100
        // sprite with pivot (100,25) gives (0.5,0.25), so the native-sized image lines up the way
        // the sprite does.
        Vector2 size = m_itemImage.sprite.rect.size;
        Vector2 pivot = m_itemImage.sprite.pivot;
        m_itemImage.SetNativeSize();
        m_itemImage.rectTransform.pivot = new Vector2(pivot.x / size.x, pivot.y / size.y);
        // Shows a small "x" followed by the formatted Value.
        m_quantityText.text = string.Format("<size=-8>x</size>{0}", NumberFormatter.ToFormattedString(ShopItem.Value));
        if (ShopItem.BonusValue > 0)
        {
            m_quantityNoBonusText.gameObject.Activate();
            // Value includes the bonus. With Value 1200 and BonusValue 200, this line shows 1000.
            m_quantityNoBonusText.text = string.Format("<size=-8>x</size>{0}", NumberFormatter.ToFormattedString(ShopItem.Value - ShopItem.BonusValue));
        }
        else
        {
            m_quantityNoBonusText.gameObject.Deactivate();
        }

        // Each Setup replaces any earlier listener, so repeated Setup keeps just one.
        Localization.Instance.OnLanguageSwitchEvent -= OnLanguageSwitch;
        Localization.Instance.OnLanguageSwitchEvent += OnLanguageSwitch;
        OnLanguageSwitch();
    }

    public void OnLanguageSwitch()
    {
        // The title is keyed by the item ID and the description by the ID plus "_d"; the
        // description field is optional.
        m_titleText.text = Localization.Instance.GetText(ShopItem.ID);
        if (m_descriptionText)
        {
            m_descriptionText.text = Localization.Instance.GetText(ShopItem.ID + "_d");
        }
        if (!string.IsNullOrEmpty(ShopItem.BannerText))
        {
            m_bannerObject.Activate();
            m_bannerText.gameObject.Activate();
            // The banner format receives the bonus share of the total as a whole percent. With
            // Value 1200 and BonusValue 200: 100 - (1000/1200)*100 = 16.67, which rounds to 17.
            m_bannerText.text = string.Format(Localization.Instance.GetText(ShopItem.BannerText), 
                Mathf.RoundToInt(100 - ((float)(ShopItem.Value - ShopItem.BonusValue) / (float)ShopItem.Value) * 100));
        }
        else
        {
            m_bannerText.gameObject.Deactivate();
            m_bannerObject.Deactivate();
        }
    }

    /// <summary>
    /// Unsubscribes so the language event no longer calls into a destroyed view.
    /// </summary>
    void OnDestroy()
    {
        Localization.Instance.OnLanguageSwitchEvent -= OnLanguageSwitch;
    }
}
