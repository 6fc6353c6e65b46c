/*
 * Holds a morale item's type, quantity and cost. Only the quantity can change, and ChangeQuantity
 * replaces it rather than adding.
 */
using UnityEngine;

public class MoraleItemData
{
    public MoraleItemType Type { get; private set; }
    public int Quantity { get; private set; }
    public int Cost { get; private set; }

    public MoraleItemData(MoraleItemType type, int quantity, int cost = 0)
    {
        Type = type;
        Quantity = quantity;
        Cost = cost;
    }

    public void ChangeQuantity(int newQuantity)
    {
        Quantity = newQuantity;
    }
}
