/// <summary>
/// Holds a store product's identifier, display name and price text, exactly as given to the
/// constructor.
/// </summary>
public class IAPItem
{
    public string Identifier;

    public string Name;

    public string Price;

    public IAPItem(string identifier, string name, string price)
    {
        this.Identifier = identifier;
        this.Name = name;
        this.Price = price;
    }
}
