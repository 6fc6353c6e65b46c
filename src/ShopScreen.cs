/*
 * Hosts the shop screen: it toggles a loading overlay, restores purchases, and refreshes every
 * PurchasePageController under its page view once the player inventory reloads. Modal controllers
 * are fetched lazily from ModalManager by name and cached. startLoad activates the screen and
 * stores the completion callback.
 */
using UnityEngine;
using System.Collections;
using System;
using FenvaLin.ResourcesManagement;
using FenvaLin.Shop;
using FenvaLin.Player;
using Belvinia.Entities;

public class ShopScreen : FadeScreen {

    Action endLoadCallback;

    private BuyCashModalController _BuyCashModal;
    /// <summary>
    /// Returns null while ModalManager has no instance; the lookup is retried on each access until
    /// a modal is cached.
    /// </summary>
    private BuyCashModalController BuyCashModal
    {
        get
        {
            if (_BuyCashModal == null && ModalManager.Instance != null)
                _BuyCashModal = ModalManager.Instance.GetModal<BuyCashModalController>("BuyCashModal");
            return _BuyCashModal;
        }
    }

    private NotEnoughCashModalController _NotEnoughCashModal;
    private NotEnoughCashModalController NotEnoughCashModal
    {
        get
        {
            if (_NotEnoughCashModal == null && ModalManager.Instance != null)
                _NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController>("NotEnoughCashModal");
            return _NotEnoughCashModal;
        }
    }

    private CyclistData cyclistToChange;

    public PageView pageView;

    public override void Start()
    {
        // Start dereferences this getter, so a NotEnoughCashModal must be registered with
        // ModalManager before this screen starts.
        NotEnoughCashModal.confirmCallback = confirmNoMoney;
    }

    public override void TransitionIn()
    {
        base.TransitionIn(); 
        pageView.Reset(false);
    }

    public void openBuyCashModal()
    {
        
    }

    public void confirmNoMoney()
    {
        
    }

    public void confirmBuyCash()
    {
        
    }

    public void Restore()
    {
        SetLoading(true);
        IAPManager.Instance.RestorePurchases(RefreshShop);
    }

    public void SetLoading(bool loading)
    {
        screenManager.LoadingScreen.SetActive(loading);
    }

    public void RefreshShop()
    {
        // The overlay is cleared on both success and failure, so the shop does not stay blocked;
        // card states refresh only after the inventory has reloaded.
        Singleton<PlayerInventory>.Instance.LoadPlayerInventory(() =>
        {
            foreach (PurchasePageController controller in pageView.GetComponentsInChildren<PurchasePageController>())
            {
                controller.Refresh();
            }
            pageView.Reset(false);
            SetLoading(false);
        },
        (Exception ex) =>
        {
            SetLoading(false);
        });
    }

    IEnumerator doSomething()
	{
		yield return new WaitForSeconds(1.0f);
		endLoadCallback();
	}

    public override void startLoad(Action callback)
    {
        gameObject.SetActive(true);
        endLoadCallback = callback;
	}
}
