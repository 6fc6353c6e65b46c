/*
 * Fallback in-app purchase handler with no store behind it. Init warns once, purchases only warn,
 * the product list is always empty and there is no play-pass product. Every method is virtual, so
 * a subclass can replace any of them.
 */
using System.Collections.Generic;

public class IAPHandlerGeneric
{
    protected bool Initialized;
    /// <summary>
    /// Never set by this class. InAppManager reads this flag and resets it to false.
    /// </summary>
    public bool ConnectionFailed;

    public IAPHandlerGeneric()
    {
    }

    public virtual void Init()
    {
        // The flag ensures the unsupported-platform warning is shown only on the first Init call.
        if (!Initialized)
        {
            Helpers.AssertWarning(false, "IAPHandlerGeneric::Init - IAPs not supported on this platform.");
            Initialized = true;
        }
    }

    public virtual void PurchaseProduct(IAPItem product)
    {
        Helpers.AssertWarning(false, "PurchaseProduct not possible - IAPs not supported on this platform.");
    }

    public virtual List<IAPItem> GetProductList()
    {
        return new List<IAPItem>();
    }

    public virtual IAPItem GetPlayPassProduct()
    {
        return null;
    }

    public virtual void OnEnable()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void OnDisable()
    {
    }
}
