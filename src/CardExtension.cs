/// <summary>
/// Fills a card's title, value, subType, rarity and chance from a JSON object. Numbers are cast to
/// int, and rarity is parsed by enum name, ignoring case.
/// </summary>
public static class CardExtension {
    public static void LoadFromJson<T>(this T card, JSONObject obj) where T : Card {
        card.title = obj.GetField("title").str;
        card.value = (int)obj.GetField("value").n;
        card.subType = obj.GetField("subType").str;        
        card.rarity = (CardRarity)System.Enum.Parse(typeof(CardRarity), obj.GetField("rarity").str, true);
        card.chance = (int)obj.GetField("chance").n;
    }
}
