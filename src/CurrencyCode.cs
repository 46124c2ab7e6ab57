using System.Collections.Generic;

/// <summary>
/// The symbol written before a store price, from the store's ISO 4217 currency code.
/// </summary>
public static class CurrencyCode
{
    private static readonly Dictionary<string, string> m_symbols = new Dictionary<string, string>
    {
        { "USD", "$" },
        { "EUR", "€" },
        { "GBP", "£" },
        { "JPY", "¥" },
        { "CNY", "¥" },
        { "KRW", "₩" },
        { "INR", "₹" },
        { "RUB", "₽" },
        { "BRL", "R$" },
        { "CAD", "CA$" },
        { "AUD", "A$" },
        { "NZD", "NZ$" },
        { "MXN", "MX$" },
        { "HKD", "HK$" },
        { "TWD", "NT$" },
        { "SGD", "S$" },
        { "CHF", "CHF" },
        { "SEK", "kr" },
        { "NOK", "kr" },
        { "DKK", "kr" },
        { "PLN", "zł" },
        { "CZK", "Kč" },
        { "HUF", "Ft" },
        { "TRY", "₺" },
        { "ILS", "₪" },
        { "UAH", "₴" },
        { "THB", "฿" },
        { "PHP", "₱" },
        { "VND", "₫" },
        { "IDR", "Rp" },
        { "MYR", "RM" },
        { "ZAR", "R" }
    };

    /// <summary>
    /// A code not in the list is shown as the code itself.
    /// </summary>
    public static string GetSymbol(string isoCurrencyCode)
    {
        string symbol;
        if (m_symbols.TryGetValue(isoCurrencyCode, out symbol))
        {
            return symbol;
        }
        return isoCurrencyCode;
    }
}
