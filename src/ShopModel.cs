/*
 * Holds the list of Promotion entries used for the shop.
 */
using DBData;
using System.Collections.Generic;
using UnityEngine;



public class ShopModel : MVCElement
{

    public List<Promotion> promotions;

}
