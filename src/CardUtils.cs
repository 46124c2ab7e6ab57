/*
 * Builds the card catalogue and draws random cards from it. Two static tables are filled lazily on
 * first access of Cards or CardsChance: subtype weights and island requirements per rarity, and
 * cards grouped by rarity then subtype, both read from server JSON. A draw picks a subtype by
 * weight among those the player's island allows, then a pickable card within it by weight. If the
 * chosen subtype yields no card, it is excluded and the draw is retried.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CardUtils
{
    /// <summary>
    /// Keyed by rarity, then by the card's subType string; each list holds the shared card
    /// instances that draws clone from.
    /// </summary>
    private static Dictionary<CardRarity, Dictionary<string, List<Card>>> m_cards = new Dictionary<CardRarity, Dictionary<string, List<Card>>>();
    /// <summary>
    /// Keyed by rarity, then by subtype name; supplies the weight and minimum island used when
    /// choosing a subtype.
    /// </summary>
    private static Dictionary<CardRarity, Dictionary<string, CardAvailability>> m_cardChances = new Dictionary<CardRarity, Dictionary<string, CardAvailability>>();

    public struct CardAvailability
    {
        public int chance;
        public int requiredIsland;
    }

    public static Dictionary<CardRarity, Dictionary<string, List<Card>>> Cards
    {
        get
        {
            // Either getter runs both initializers; each initializer returns early when its own
            // table is already filled, so neither is built twice.
            if (m_cards.Count <= 0)
            {
                Initialize();
            }
            return m_cards;
        }
    }

    public static Dictionary<CardRarity, Dictionary<string, CardAvailability>> CardsChance
    {
        get
        {
            if (m_cardChances.Count <= 0)
            {
                Initialize();
            }
            return m_cardChances;
        }
    }

    private static void Initialize()
    {
        InitializeCardChances();
        InitializeCards();
    }

    private static void InitializeCardChances()
    {
        if (m_cardChances.Count > 0)
        {
            return;
        }

        MVCApplication instance = MVCApplication.instance;

        JSONObject objData = instance.serverJsonManager.GetJSONObject("Card_Chance_Rarity");

        // Every CardRarity value must have a field in the chance JSON, because each one is looked
        // up without a check.
        foreach (CardRarity cardRarity in Enum.GetValues(typeof(CardRarity)))
        {
            JSONObject rarityData = objData.GetField(cardRarity.ToString());
            m_cardChances[cardRarity] = new Dictionary<string, CardAvailability>();

            List<string> rariryDataKeys = rarityData.keys;
            for (int i = 0; i < rariryDataKeys.Count; i++)
            {
                JSONObject typeData = rarityData.GetField(rariryDataKeys[i]);

                CardAvailability cardAvailability = new CardAvailability
                {
                    chance = (int)typeData.GetField("chance").n,
                    requiredIsland = (int)typeData.GetField("requiredIsland").n
                };
                m_cardChances[cardRarity].Add(rariryDataKeys[i], cardAvailability);
            }
        }
    }

    private static void InitializeCards()
    {
        if (m_cards.Count > 0)
        {
            return;
        }

        MVCApplication instance = MVCApplication.instance;

        JSONObject objData = instance.serverJsonManager.GetJSONObject("Cards");

        for (int i = 0; i < objData.keys.Count; i++)
        {
            JSONObject cardData = objData.GetField(objData.keys[i]);
            string cardType = cardData.GetField("type").str;

            Card card = null;
            // Only the three listed type strings produce a card; entries of any other type are
            // skipped.
            if (cardType.Equals("PetCard"))
            {
                card = PetCard.FromJson(cardData);
            }

            if (cardType.Equals("ResourceCard"))
            {
                card = ResourceCard.FromJson(cardData);
            }

            if (cardType.Equals("PowerUpCard"))
            {
                card = PowerUpCard.FromJson(cardData);
            }

            if (card != null)
            {
                // The JSON key becomes the card id, replacing any id the factory set; draws and
                // GetSingleCard match on it.
                card.id = objData.keys[i];
                if (!m_cards.ContainsKey(card.rarity))
                {
                    m_cards[card.rarity] = new Dictionary<string, List<Card>>();
                }

                if (!m_cards[card.rarity].ContainsKey(card.subType))
                {
                    m_cards[card.rarity][card.subType] = new List<Card>();
                }

                m_cards[card.rarity][card.subType].Add(card);
            }
        }
    }

    public static Dictionary<CardRarity,List<Card>> PickupCards(IChest fromChest)
    {
        // The result maps each rarity to how many cards to draw for it.
        var cardInfo = TreasuresUtils.GetCards(fromChest);

        var instance = MVCApplication.instance;

        var cards = new Dictionary<CardRarity, List<Card>>();

        foreach (var rarity in cardInfo.Keys)
        {
            // Rarities with a count of zero or less get no entry in the returned dictionary.
            if (cardInfo[rarity] > 0)
            {
                List<Card> cardList = new List<Card>();
                for (int i = 0; i < cardInfo[rarity]; i++)
                {
                    var card = GetCard(rarity);
                    // A draw that finds nothing is skipped, so a list can be shorter than its
                    // requested count.
                    if (card != null)
                    {
                        // Each drawn card is cloned so the caller can change it without touching
                        // the shared catalogue instance.
                        cardList.Add((Card)card.Clone());
                    }
                }
                cards.Add(rarity, cardList);
            }
        }
        return cards;
    }

    private static string ChooseCardSubType(CardRarity rarity, List<string> excludedSubtypes = null)
    {
        var instance = MVCApplication.instance;
        var totalChance = 0;

        Dictionary<string, int> itemsToChoose = new Dictionary<string, int>();
        foreach (var cardType in CardsChance[rarity].Keys)
        {
            var cardData = CardsChance[rarity][cardType];

            if (excludedSubtypes != null && excludedSubtypes.Contains(cardType))
            {
                continue;
            }

            // A subtype qualifies once the player's island number reaches its requiredIsland; for
            // example, a requirement of 3 is allowed on island 3 and above.
            if (cardData.requiredIsland <= instance.model.IslandsModel.PlayerIsland.IslandNumber)
            {
                itemsToChoose.Add(cardType, cardData.chance);
                totalChance += cardData.chance;
            }
        }

        return ChoseItem(itemsToChoose, totalChance);
    }

    private static Card GetCard(CardRarity rarity)
    {
        Card wonCard = null;
        string tempCardType = string.Empty ;

        var excludedSubtypes = new List<string>();

        // Each pass adds the chosen subtype to the exclusions. The loop ends when a card is found,
        // or when ChoseItem returns an empty string because no weighted subtype remains.
        do
        {
            tempCardType = ChooseCardSubType(rarity, excludedSubtypes);
            wonCard = TryToGetCard(rarity, tempCardType);
            excludedSubtypes.Add(tempCardType);
        } while (wonCard == null && !string.IsNullOrEmpty(tempCardType));

        return wonCard;
    }

    private static Card TryToGetCard(CardRarity cardRarity, string subtype)
    {
        Debug.Log(cardRarity + " : " + subtype);
        // Returns null if the chosen subtype has no cards at this rarity, including the empty string.
        Dictionary<string, List<Card>> cardsByRarity;
        List<Card> cardSubtypeByRarity;
        if (!Cards.TryGetValue(cardRarity, out cardsByRarity) || !cardsByRarity.TryGetValue(subtype, out cardSubtypeByRarity))
        {
            return null;
        }
        var totalChance = 0;

        Dictionary<string, int> itemsToChoose = new Dictionary<string, int>();
        for (int i = 0; i < cardSubtypeByRarity.Count; i++)
        {
            // Cards whose CanBePicked is false are left out of the weighted choice entirely.
            if (cardSubtypeByRarity[i].CanBePicked())
            {
                itemsToChoose.Add(cardSubtypeByRarity[i].id, cardSubtypeByRarity[i].chance);
                totalChance += cardSubtypeByRarity[i].chance;
            }
        }
        
        var cardId = ChoseItem(itemsToChoose, totalChance);

        // Returns null when no card id equals the chosen id.
        return cardSubtypeByRarity.Find(c =>
        {
            return c.id.Equals(cardId);
        });
    }

    /// <summary>
    /// Picks a key with probability equal to its weight divided by totalChance. A random value from
    /// 0 up to, but not including, totalChance is reduced by each weight in turn until it falls
    /// below one. For example, with A=30 and B=70 listed in that order, a draw of 45 passes A
    /// (45-30=15) and lands on B since 15&lt;70.
    /// </summary>
    public static string ChoseItem(Dictionary<string, int> itemsToChoose, int totalChance)
    {
        string result = string.Empty;

        int randomValue = UnityEngine.Random.Range(0, totalChance);
        foreach (var item in itemsToChoose.Keys)
        {
            if (randomValue < itemsToChoose[item])
            {
                result = item;
                break;
            }
            else
            {
                randomValue -= itemsToChoose[item];
            }
        }
        // With no items, or a total that the draw never falls under, the empty string is returned.
        return result;
    }

    public static CardRarity GetCardRarityFromchest(IChest chest)
    {
        CardRarity cardType = CardRarity.Common;

        // Chest types not listed here keep the Common default.
        switch (chest.chestType)
        {
            case Chest.Wood:
                cardType = CardRarity.Common;
                break;
            case Chest.Silver:
                cardType = CardRarity.Rare;
                break;
            case Chest.Gold:
                cardType = CardRarity.Epic;
                break;
            case Chest.Royal:
                cardType = CardRarity.Legendary;
                break;
            case Chest.Pet:
                cardType = CardRarity.PetChestCard;
                break;

        }

        return cardType;
    }

    public static Card GetExtraCard(IChest chest)
    {
        return GetCard(GetCardRarityFromchest(chest));
    }

    public static Card GetSingleCard(CardRarity cardRarity, string cardName)
    {
        // Looks up the rarity with the indexer, so a rarity absent from the catalogue throws; the
        // match is the shared instance, not a clone.
        foreach (var key in Cards[cardRarity].Keys)
        {
            var card = Cards[cardRarity][key].Find(c =>
            {
                return c.id.Equals(cardName);
            });
            if (card != null)
            {
                return card;
            }
        }
        return null;
    }

    public static List<Card> GetUnlockedCards(int islandNumber)
    {
        List<Card> unlockedCards = new List<Card>();

        foreach (var cardRarity in Cards.Keys)
        {
            foreach (var cardType in Cards[cardRarity].Keys)
            {
                for (int i = 0; i < Cards[cardRarity][cardType].Count; i++)
                {
                    var card = Cards[cardRarity][cardType][i];
                    
                    // Requires an exact island match, so only cards that unlock at exactly that
                    // island are listed; pet cards are ignored here.
                    if(card is ResourceCard && (card as ResourceCard).requiredIsland == islandNumber)
                    {
                        unlockedCards.Add(card);
                    }

                    if (card is PowerUpCard && (card as PowerUpCard).requiredIsland == islandNumber)
                    {
                        unlockedCards.Add(card);
                    }
                }
            }
        }
        return unlockedCards;
    }

    public static List<Card> GetUnlockedPetCard(PetType petTpe, int petLevel)
    {
        // The pet type is written to a static on PetCard and stays set after this call returns.
        PetCard.PetType = petTpe;
        List<Card> unlockedCards = new List<Card>();

        foreach (var cardRarity in Cards.Keys)
        {
            foreach (var cardType in Cards[cardRarity].Keys)
            {
                for (int i = 0; i < Cards[cardRarity][cardType].Count; i++)
                {
                    var card = Cards[cardRarity][cardType][i];

                    // Only pet cards whose required level equals petLevel exactly are returned.
                    if (card is PetCard && (card as PetCard).requiredPetLevel == petLevel)
                    {
                        unlockedCards.Add(card);
                    }

                }
            }
        }
        return unlockedCards;
    }
}
