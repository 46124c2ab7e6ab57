using System;
using System.Collections.Generic;
using System.Reflection;
using GameSparks.Core;

/// <summary>
/// Turns a data record's public fields into request data under the field names, the reverse of
/// the FromJson readers in DBData (SocialInfo, CompletedIsland, PetQuest, ItemPurchased).
/// </summary>
public static class GameSparksSerializer
{
    public static GSRequestData ObjectToGSData(object obj)
    {
        GSRequestData data = new GSRequestData();
        foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = field.GetValue(obj);
            // A null field is left out, so the reader keeps its default (PetQuest.Id).
            if (value == null)
                continue;

            if (value is string)
                data.AddString(field.Name, (string)value);
            // The readers take enums as numbers (PetQuest.Difficulty).
            else if (value is Enum)
                data.AddNumber(field.Name, Convert.ToInt32(value));
            else if (value is int)
                data.AddNumber(field.Name, (int)value);
            else if (value is double)
                data.AddNumber(field.Name, (double)value);
            else if (value is List<string>)
                data.AddStringList(field.Name, (List<string>)value);
        }
        return data;
    }
}
