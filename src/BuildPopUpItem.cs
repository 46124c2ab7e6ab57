/*
 * Represents one building tile in the purchase pop-up: its image, cost text, check mark and
 * button. The handler sets the flags and calls the setters. SetProductCostText then chooses
 * between the normal cost, the half-price repair cost and the check mark, and colours a current
 * purchase green or yellow from an affordability query. A click sends a try.to.upgrade.building
 * notification carrying the tile's building base and the tile itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildPopUpItem : MVCElement
{
    #region Declaration
    private Image _itemImage;
    private TextMeshProUGUI _itemCostText;
    private Button _itemButtom;
    private Image _checkImage;
    public Image itemPurchasedImage;

    #endregion
    #region Accessors

    /// <summary>
    /// Looks up the component on first use and caches it; Unity's boolean test also repeats the
    /// lookup if the cached component has been destroyed.
    /// </summary>
    public Image itemImage
    {
        get
        {
            if (!_itemImage)
            {
                _itemImage = GetComponent<Image>();
            }
            return _itemImage;
        }
    }
    public TextMeshProUGUI itemCostText
    {
        get
        {
            if (!_itemCostText)
            {
                _itemCostText = GetComponentInChildren<TextMeshProUGUI>();
            }

            return _itemCostText;
        }
    }
    public Button itemButtom
    {
        get
        {
            if (!_itemButtom)
            {
                _itemButtom = GetComponentInChildren<Button>();
            }
            return _itemButtom;
        }
    }
    public Image checkImage
    {
        get
        {
            if (!_checkImage)
            {
                // Expects a child named imgCheck; without one, Find returns null and the
                // GetComponent call throws.
                _checkImage = transform.Find("imgCheck").GetComponent<Image>();
            }
            return _checkImage;
        }
    }

    #endregion
    #region Unity Callbacks
    void Awake()
    {
        SetButtonAction();
    }
    #endregion

    #region Setting Item Values
    public void SetItemLocked(bool canUnlock)
    {
        // A false argument greys the image, applies the disabled material and blocks clicks; true
        // restores white, clears the material and allows clicks.
        if (!canUnlock)
        {
            itemImage.color = Color.gray;
            itemImage.material = app.inGameObjectReferences.disabledImageMaterial;

            LockInteration();
        }
        else
        {
            itemImage.color = Color.white;
            itemImage.material = null;

            UnlockInteration();
        }

    }

    public void SetItemImage(Sprite itemSprite)
    {
        itemImage.sprite = itemSprite;
        itemImage.preserveAspect = true;
    }

    void SetButtonAction()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            TryToUpgrade();
        });
    }

    public void LockInteration()
    {
        itemButtom.interactable = false;
    }

    public void UnlockInteration()
    {
        itemButtom.interactable = true;
    }

    public void TryToUpgrade()
    {
        app.InGamePlayNotify("try.to.upgrade.building", null, buildingBaseReference, this);
    }
    public BuildingBase buildingBaseReference;
    public bool isCurrentBuy;
    public bool wasPurchased;
    public GameObject wrench;

    public void SetProductCostText(double value)
    {
        // A tile that is neither bought nor under repair shows its price. Only the current buy
        // stays clickable; the others get grey text and a disabled button.
        if (!wasPurchased && !wrench)
        {
            itemCostText.gameObject.Activate();

            itemCostText.text = NumberFormatter.ToFormattedString(value);
            checkImage.gameObject.Deactivate();

            if (isCurrentBuy)
            {
                CheckCurrentBuyTextColor(value);
            }
            else
            {
                itemCostText.color = Color.gray;
                itemButtom.interactable = false;
            }

        }
        else
        {
            if (wrench)
            {
                SetProductDamagedCostText(value);
            }
            else
            {
                // A bought tile without a wrench replaces its price with the check mark.
                itemCostText.gameObject.Deactivate();
                checkImage.gameObject.Activate();
            }
        }
    }
    public void SetProductDamagedCostText(double value)
    {
        // The repair price is half the building price, truncated to int; 1001 gives 500.5 and
        // shows 500.
        int newValue = (int)(value * 0.5f);
        itemCostText.gameObject.Activate();
        itemCostText.text = NumberFormatter.ToFormattedString(newValue);
        checkImage.gameObject.Deactivate();
        CheckCurrentBuyTextColor(newValue);
    }

    void CheckCurrentBuyTextColor(double value)
    {
        // The text turns green when CanBuy reports enough cash for the value and yellow otherwise;
        // the colour is set inside the callback.
        InventoryManager.instance.CanBuy(DBData.UserResources.Cash, value, this.addAction<bool>((bool canPurchase) =>
        {
            if (canPurchase)
            {
                itemCostText.color = Color.green;
            }
            else
            {
                itemCostText.color = Color.yellow;
            }
        }));
    }
    #endregion
    public void ResetItem()
    {
        // Clears only the flags; the visuals change on the next state refresh.
        isCurrentBuy = false;
        wasPurchased = false;
    }
}
