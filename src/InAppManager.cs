/*
 * Singleton that forwards each in-app purchase call, along with Unity's OnEnable, Update and
 * OnDisable messages, to one IAPHandlerGeneric instance. Every member dereferences the handler
 * field directly. That field must therefore be assigned before any of them runs, or the call
 * throws NullReferenceException.
 */
using System.Collections.Generic;
using UnityEngine;

public class InAppManager : Singleton<InAppManager>
{
    private IAPHandlerGeneric handler;

    protected InAppManager()
    {
    }

    public bool ConnectionFailed
    {
        get
        {
            return handler.ConnectionFailed;
        }
    }

    public void Init()
    {
        handler.Init();
    }

    public void PurchaseProduct(IAPItem product)
    {
        handler.PurchaseProduct(product);
    }

    public void ResetConnectionFailed()
    {
        // After this, ConnectionFailed reads false until the handler sets the flag again.
        handler.ConnectionFailed = false;
    }

    public List<IAPItem> GetProductList()
    {
        return handler.GetProductList();
    }

    public IAPItem GetPlayPassProduct()
    {
        return handler.GetPlayPassProduct();
    }

    private void OnEnable()
    {
        handler.OnEnable();
    }

    private void Update()
    {
        handler.Update();
    }

    private void OnDisable()
    {
        handler.OnDisable();
    }
}
