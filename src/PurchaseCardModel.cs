/*
 * Holds display data for one store purchase card plus its IAPPackage; the currency getters scan
 * the package's AddedValues for a label and return the first match's quantity cast to int, or 0
 * when no entry matches.
 */
using UnityEngine;
using Belvinia.Entities;

public class PurchaseCardModel {
    public string title = string.Empty;
    public string price = string.Empty;
    public string description = string.Empty;
    public string image = string.Empty;
    public string bundle = string.Empty;
    public string storeId = string.Empty; 
    public bool isNonConsumable;
    public IAPPackage IAP;

    public int GetSoftCurrencyValue()
    {
        return GetItemQuantity("C_SOFT");
    }

    public int GetHardCurrencyValue()
    {
        return GetItemQuantity("C_HARD");
    }

    private int GetItemQuantity(string label)
    {
        foreach (AddedValue v in IAP.AddedValues)
        {
            if (v.item_label == label)
                return (int)v.quantity;
        }
        return 0;
    }
}
