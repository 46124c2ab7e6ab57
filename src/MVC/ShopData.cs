/*
 * Builds shop entries from JSON sections that the shared MVCApplication.instance.serverJsonManager
 * returns by name: "IAI", "IAP", "Bundles" and "TieredShopItems". ShopItem.LoadItem(string) routes
 * an id in one of three ways. Ids starting with "UR_" are parsed from the id text itself. Other
 * ids are looked up in the IAI section, then in IAP, and give null if found in neither.
 * LoadFromObject copies one JSON entry's fields into a ShopItem. BundleItem and TieredItem each
 * read one entry of their own section and turn its JSON arrays into lists.
 */
using System.Collections.Generic;

using System;

  public class ShopData {
    public enum ItemKind { IAP, IAI, RESOURCE, BUNDLE }
    /// <summary>
    /// This data structure represent in-app-item or in-app-purchase and item that can be acquired 
    /// without real money. All the costs (like price, value etc.) are integer numbers.
    /// </summary>
    public class ShopItem {
      private string id;
      private ItemKind m_type;
      private int m_value;
      private DBData.UserResources m_valueResource;
      private int m_price;
      private DBData.UserResources m_priceResoruce;
      private int m_bonusValue;
      private string m_bannerText;

      public string ID { get { return id; } }
      public ItemKind Type { get { return m_type; } }
      /// <summary>
      /// Value and Price return the int fields as double, so callers always get whole numbers.
      /// </summary>
      public double Value { get { return m_value; } }
      public DBData.UserResources ValueResource { get { return m_valueResource; } }
      public double Price { get { return m_price; } }
      public DBData.UserResources PriceResource { get { return m_priceResoruce; } }
      public int BonusValue { get { return m_bonusValue; } }
      public string BannerText { get { return m_bannerText; } }

      public static ShopItem LoadItem(string itemId) {
        MVCApplication app = MVCApplication.instance;

				// if our item denoted as resource item
				if (itemId.StartsWith ("UR_"))
					return LoadUserResourceItem (itemId);
				
        // IAI is checked before IAP, so an id present in both sections loads as an IAI item.
        if (app.serverJsonManager.GetJSONObject("IAI").HasField(itemId))
          return LoadFromObject(itemId, ItemKind.IAI, app.serverJsonManager.GetJSONObject("IAI").GetField(itemId));
        else if (app.serverJsonManager.GetJSONObject("IAP").HasField(itemId))
          return LoadFromObject(itemId, ItemKind.IAP, app.serverJsonManager.GetJSONObject("IAP").GetField(itemId));
				else 
					return null;
      }

			public static ShopItem LoadUserResourceItem(string itemId) {
				
				// Splits on every underscore, so the id needs at least three parts: parts[1] names
				// the resource and parts[2] the amount. "UR_Cash_50" gives value 50 of Cash with
				// id "UR_Cash"; fewer parts throw IndexOutOfRange and a non-numeric amount throws
				// FormatException.
				string[] parts = itemId.Split ('_');

				// Enum.IsDefined with a string matches member names exactly and case-sensitively.
				// An unknown resource name returns null instead of throwing.
				if (Enum.IsDefined (typeof(DBData.UserResources), parts [1])) {
					// Price, price resource, bonus value and banner text keep their default
					// values: 0, the enum's zero value and null.
					return new ShopItem {
						id = parts[0] + "_" + parts[1],
						m_type = ItemKind.RESOURCE,
						m_value = int.Parse (parts[2]),
						m_valueResource = (DBData.UserResources)Enum.Parse(typeof(DBData.UserResources),  parts[1])
						// all default
					};
				} else 
					return null;						
			}

			/// <summary>
			/// type.ToString() names the section, so ItemKind.IAP reads "IAP". No HasField check is
			/// made here, unlike LoadItem(string).
			/// </summary>
			public static ShopItem LoadItem (ItemKind type, string itemId) {
				return LoadFromObject (itemId, type, MVCApplication.instance.serverJsonManager.GetJSONObject(type.ToString()).GetField(itemId));		
			}

      private static ShopItem LoadFromObject(string itemId, ItemKind type, JSONObject jsonObject) {
        ShopItem result = new ShopItem();
        result.id = itemId;
        result.m_type = type;
        // JSON numbers are truncated by the int cast, so 9.7 becomes 9. The same applies to price
        // and bonusValue.
        result.m_value = (int)jsonObject.GetField("value").n;
        result.m_valueResource = (DBData.UserResources)System.Enum.Parse(typeof(DBData.UserResources), jsonObject.GetField("valueResource").str);

        // Only IAI entries read a price. Other kinds keep price 0 and the default price resource.
        if (type == ItemKind.IAI) {
          result.m_price = (int)jsonObject.GetField("price").n;
          result.m_priceResoruce = (DBData.UserResources)System.Enum.Parse(typeof(DBData.UserResources), jsonObject.GetField("priceResource").str);
        }

        result.m_bannerText = jsonObject.GetField("bannerText").str;
        result.m_bonusValue = (int)jsonObject.GetField("bonusValue").n;
        return result;
      }
    }

    public struct BundleItem {
      public ItemKind Kind;
      public string Id;
      public List<string> Items;
      public double Price;
      public double Discount;
			/// <summary>
			/// Load does not assign Version, so a loaded bundle has 0 here.
			/// </summary>
			public int Version;

			public static BundleItem Load(string id) {
				JSONObject data = MVCApplication.instance.serverJsonManager.GetJSONObject("Bundles").GetField (id);
				// The "type" string must exactly name an ItemKind member, otherwise Enum.Parse
				// throws ArgumentException.
				return new BundleItem {
					Kind = (ItemKind)System.Enum.Parse(typeof(ItemKind), data.GetField("type").str),
					Id = id,
					Price = data.GetField ("price").n,
					Discount = data.GetField ("discount").n,
					Items = data.GetField ("items").list.ConvertAll (
						(JSONObject obj) => obj.str
					)
				};
			}
    }

		public class TieredItem {
			public string Id {
				get;
				private set;
			}

			public ItemKind Type {
				get;
				private set;
			}

			public List<string> Items {
				get;
				private set;
			}

			/// <summary>
			/// Filled from its own "amount" array. Load does not check its length against Items.
			/// </summary>
			public List<int> Amount {
				get;
				private set;
			}

			public double ResetTime {
				get;
				private set;
			}

			public static TieredItem Load(string id) {
				JSONObject data = MVCApplication.instance.serverJsonManager.GetJSONObject("TieredShopItems").GetField (id);

				// ResetTime is kept as the raw JSON number, with no unit conversion.
				return new TieredItem {
					Id = id,
					ResetTime = data.GetField ("resetTime").n,
					Type = (ItemKind)Enum.Parse(typeof(ItemKind), data.GetField("type").str),
					Items = data.GetField ("items").list.ConvertAll (
						(JSONObject obj) => obj.str
					),
					Amount = data.GetField ("amount").list.ConvertAll (
						(JSONObject obj) => (int)obj.n
					),
				};
			}
		}
  }
