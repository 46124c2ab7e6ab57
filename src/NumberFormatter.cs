using System.Globalization;

/// <summary>
/// Number texts for the HUD, in the rule of ExtensionMethods.ToString(long, raw): 1000000 = 1M;
/// 10000 = 10K; 5000 = 5,000; raw gives plain digits, e.g. a 500 slice at x3 shows 1500.
/// </summary>
public static class NumberFormatter
{
	public static string ToFormattedString(this int value, bool raw = false)
	{
		return ToFormattedString((double)value, raw);
	}

	/// <summary>
	/// Fractions are cut, so 1999.9 shows as 1,999.
	/// </summary>
	public static string ToFormattedString(double value, bool raw = false)
	{
		return ExtensionMethods.ToString((long)value, raw);
	}

	/// <summary>
	/// Reads a shown text back as a number: "5,000" gives 5000, "25K" 25000 and "3M" 3000000, so a
	/// unit text gives the rounded value it shows. A text that is not a number, such as the empty
	/// text before the first update, reads as 0.
	/// </summary>
	public static double FromFormattedString(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}

		double unit = 1;
		if (text.EndsWith("M"))
		{
			unit = 1000000;
			text = text.Substring(0, text.Length - 1);
		}
		else if (text.EndsWith("K"))
		{
			unit = 1000;
			text = text.Substring(0, text.Length - 1);
		}

		double value;
		double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
		return value * unit;
	}
}
