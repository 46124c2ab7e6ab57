using GameSparks.Core;
using System.Text.RegularExpressions;
using DBData;

public static class ExtensionScriptData
{
    public static T GetEnum<T>(this GSData me, string name) where T : System.IConvertible
    {
        // A stored integer takes priority over a stored name. Otherwise Enum.Parse reads the value
        // as a name, and that throws if the name is null or unknown.
        if(me.GetInt(name) != null)
        {
            return (T)System.Enum.ToObject(typeof(T), me.GetInt(name).Value);
        }

        return (T)System.Enum.Parse(typeof(T), me.GetString(name));
    }

    public static string EncodeGS(this string me)
    {
        return Regex.Replace(me, @"\\u(?<Value>[a-fA-F0-9]{4})", m => {
             return ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
         });
    }
    
    public static string LocalizationKey (this UserResources resource)
	{
		return "resource_"+resource.ToString();
	}
    
    public static UserResources GetToken(this PetType me, TokenType type)
    {   
        // The token name is "P", then the pet type's name, then the token type's name. If
        // UserResources has no member with that name, the parse failure is rethrown as a generic
        // exception.
        string tokenName = "P"+me+type;
        try
        {
            return (UserResources) System.Enum.Parse(typeof(UserResources), tokenName);
        }
        catch
        {
            throw new System.Exception("token doesn't exist");
        }
    }
}
