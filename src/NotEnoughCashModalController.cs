/*
 * Tells the player they lack cash or coins and, on confirm, switches the screen manager to the
 * shop screen. SetModalType fills the title, content and button labels with the localized texts
 * for the chosen currency.
 */
using UnityEngine;
using TMPro;
using FenvaLin.Localization;

public class NotEnoughCashModalController : AbstractModalController {

	public enum CashModalType {
		CASH, COIN
	};

	public ShopScreen		shopScreen;

	public TextMeshProUGUI titleLabel;
	public TextMeshProUGUI buttonLabel;
	public TextMeshProUGUI contentLabel;

	public override void Start() {
		base.Start();
	}

	public void SetModalType(CashModalType type){
		switch (type) {
		case CashModalType.CASH:
			titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_CASH");
			contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CASH_NEEDED");
			buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_CASH");
				break;
		case CashModalType.COIN:
			titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_NOT_COINS");
			contentLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_COINS_NEEDED");
			buttonLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_GET_MORE_COINS");
			break;
		}
	}

	/// <summary>
	/// The base confirm runs before the shop screen is opened.
	/// </summary>
	public override void onConfirm () {
		base.onConfirm ();
		shopScreen.screenManager.Change( shopScreen );
	}
}
