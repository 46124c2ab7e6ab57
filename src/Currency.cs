/*
 * Holds one currency type with a double balance; the add, subtract, set and clear methods change
 * that balance directly, and nothing stops it going negative.
 */
using UnityEngine;

public class Currency
{
    public CurrencyType currencyType;
    public double currencyFunds;

    public Currency(CurrencyType currencyType, double currencyFunds = 0)
    {
        this.currencyType = currencyType;
        this.currencyFunds = currencyFunds;
    }

    public void SubtractFunds(double valueToSubtract)
    {
        currencyFunds -= valueToSubtract;
    }

    public void AddFunds(double valueToAdd)
    {
        currencyFunds += valueToAdd;
    }

    public void SetFunds(double valueToSet)
    {
        currencyFunds = valueToSet;
    }

    public void ClearFunds()
    {
        currencyFunds = 0;
    }
}
