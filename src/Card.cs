/*
 * Base for cards holding shared data fields, with subclasses supplying their resource, pick rule,
 * texts and dismiss sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class Card : ICloneable
{ 
    public string id;
    public string title;
    public int value;
    public string subType;
    public CardRarity rarity;
    public int chance;

    public abstract DBData.UserResources GetResource();
    public abstract bool CanBePicked();
    public abstract string GetResourceString();
    public abstract string GetEffectName();
    public abstract void PlayDismissSound();
    public abstract string GetDescription();

    public object Clone()
    {
        // MemberwiseClone shallow-copies the runtime subclass, so referenced objects stay shared
        // with the original.
        return this.MemberwiseClone();
    }
}
