using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups shop items under a key.
/// </summary>
public class ShopItemGroupHUD : MVCElement
{
    public string keyGroup;
    
    List<GameObject> m_items = new List<GameObject>();
}
