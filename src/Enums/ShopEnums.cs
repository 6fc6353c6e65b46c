/// <summary>
/// Parts of a bike; the names are the item types of the catalogue (Enum.Parse of the item type).
/// </summary>
public enum BikePartType
{
    FRAME,
    HANDLEBAR,
    PEDAL,
    SHIFTER,
    WHEEL
}

/// <summary>
/// Bike parameters shown by the bike screens (BikeData.FlatEffect, MountainEffect,
/// FinishingEffect, AerodynamicsEffect).
/// </summary>
public enum BikeParamType
{
    FLAT_EFFECT,
    MOUNTAIN_EFFECT,
    FINISHING_EFFECT,
    AERODYNAMICS_EFFECT
}

/// <summary>
/// Filters of the cyclist replacement list: ownership (ALL, OWNED, AVALIABLE) and rarity
/// (ALL, GOLD, SILVER, BRONZE). NONE means no filter asked.
/// </summary>
public enum ShopFilteringType
{
    NONE,
    ALL,
    OWNED,
    AVALIABLE,
    GOLD,
    SILVER,
    BRONZE
}

/// <summary>
/// The two currencies; the names are the currency item types of the catalogue.
/// </summary>
public enum CurrencyType
{
    Soft,
    Hard
}

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Shop page an IAP package is shown on; the names are the values of the package property
    /// "Shop_View".
    /// </summary>
    public enum IAPShopViewEnum
    {
        Packs,
        SoftCurrency,
        HardCurrency,
        Feature
    }
}
