/*
 * Shop item view that stores a tiered item entry.
 */
using UnityEngine;

public class TieredShopItemHUD : ShopItemHUD
{
    ShopData.TieredItem tieredItem;
}
