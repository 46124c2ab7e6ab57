using GameSparks.Core;
using System.Text.RegularExpressions;
using DBData;

public static class ExtensionScriptData
{
    public static T GetEnum<T>(this GSData me, string name) where T : System.IConvertible
    {
        if(me.GetInt(name) != null)
        {
            return (T)System.Enum.ToObject(typeof(T), me.GetInt(name).Value);
        }

        string str = me.GetString(name);
        
        return (T)System.Enum.Parse(typeof(T), str);
    }

    public static string EncodeGS(this string me)
    {
        string converted = Regex.Replace(me, @"\\u(?<Value>[a-fA-F0-9]{4})", m => {
             return ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
         });
         
        return converted;
    }
    
    public static string LocalizationKey (this UserResources resource)
	{
		return "resource_"+resource.ToString();
	}
    
    public static UserResources GetToken(this PetType me, TokenType type)
    {   
        string tokenName = "P"+me+type;
        try
        {
            UserResources resource = (UserResources) System.Enum.Parse(typeof(UserResources), tokenName);
            return resource;
        }
        catch
        {
            throw new System.Exception("token doesn't exist");
        }
    }
}
