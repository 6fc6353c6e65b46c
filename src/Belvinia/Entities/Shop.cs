namespace Belvinia.Entities
{
    /// <summary>
    /// A purchase of a catalogue item (or package) paid with the player's currencies.
    /// </summary>
    public class BuyTransaction : DictionaryBasedEntity
    {
    }

    /// <summary>
    /// A catalogue package of items sold as one.
    /// </summary>
    public class ItemPackage : Resource
    {
    }

    /// <summary>
    /// An in-app purchase as the platform records it, from its start to the verified store receipt.
    /// </summary>
    public class IAPTransaction : DictionaryBasedEntity
    {
    }
}
