/*
 * Offers a paid refill when the player runs out of playpasses or stamina. SetModalType stores the
 * type and sets the texts, icon and refill price. onConfirm then checks affordability for that
 * type and either refills, or closes and opens the cash modal set to CASH. confirmCallback runs
 * after either outcome.
 */
using UnityEngine;
using TMPro;
using FenvaLin.Localization;

public class NotEnoughStaminaModalController : AbstractModalController {

	public enum EnergyModalType {
		PLAYPASS, 
		STAMINA		
	};

	public TextMeshProUGUI titleLabel;
	public TextMeshProUGUI buttonLabel;
	public TextMeshProUGUI contentLabel;
	public TextMeshProUGUI refilValue;

	private NotEnoughCashModalController _NotEnoughCashModal;
	/// <summary>
	/// Looked up by name from ModalManager on first use; it stays null while ModalManager.Instance
	/// is absent and is looked up again on the next access.
	/// </summary>
	private NotEnoughCashModalController NotEnoughCashModal {
		get {
			if(_NotEnoughCashModal == null && ModalManager.Instance != null)
				_NotEnoughCashModal = ModalManager.Instance.GetModal<NotEnoughCashModalController> ("NotEnoughCashModal");

			return _NotEnoughCashModal;
		}
	}

	PlaypassController _PlaypassControllerInstance;
	/// <summary>
	/// Found in the scene with FindObjectOfType and cached; the search repeats while none is found.
	/// </summary>
	PlaypassController PlaypassControllerInstance
	{
		get
		{
			if (_PlaypassControllerInstance == null)
			{
				_PlaypassControllerInstance = FindObjectOfType<PlaypassController>();
			}
			return _PlaypassControllerInstance;
		}
	}


	public GameObject StaminaImage;
	public GameObject PlaypassImage;

	EnergyModalType currentType;

	public override void Start()
	{
		base.Start();
	}

	public void SetModalType(EnergyModalType type)
	{
		currentType = type;
		// Both icons are hidden first, so only the icon of the chosen type ends up active.
		PlaypassImage.SetActive(false);
		StaminaImage.SetActive(false);
		switch (type) {
		case EnergyModalType.PLAYPASS:
			titleLabel.text		= LocalizationManager.Instance.GetLocalizedString("ID_NOT_PLAYPASS");
			contentLabel.text	= LocalizationManager.Instance.GetLocalizedString("ID_PLAYPASS_NEEDED");
			buttonLabel.text	= LocalizationManager.Instance.GetLocalizedString("ID_REFIL_PLAYPASS");
			PlaypassImage.SetActive(true);
			// Playpass refills are priced from the playpass data; stamina uses the tour ticket
			// data.
			refilValue.text 	= GameDataManager.Instance.PlaypassStaticData.RefillPrice.ToString();
			break;
		case EnergyModalType.STAMINA:
			titleLabel.text		= LocalizationManager.Instance.GetLocalizedString("ID_NOT_STAMINA");
			contentLabel.text	= LocalizationManager.Instance.GetLocalizedString("ID_STAMINA_NEEDED");
			buttonLabel.text	= LocalizationManager.Instance.GetLocalizedString("ID_REFIL_STAMINA");
			StaminaImage.SetActive(true);
			refilValue.text 	= GameDataManager.Instance.TourTicketStaticData.RefillPrice.ToString();
			break;
		}
	}

	public override void onConfirm()
	{
		SoundManager.Instance.PlaySound("BUY", false);
		// If SetModalType was never called, currentType holds its default value, the first enum
		// member PLAYPASS.
		switch ( currentType )
		{
		case EnergyModalType.PLAYPASS:
            if (GameDataManager.Instance.PlayerStateData.CanAffordBuyingPlayPasses())
			{
				GameDataManager.Instance.PlayerStateData.RefillPlaypass();
				PlaypassControllerInstance.UpdatePlaypassCounter();	
				Close();
			}
			else
			{
				Close();
				OpenNotEnoughCashModal();
			}
			break;
		case EnergyModalType.STAMINA:
			if (GameDataManager.Instance.PlayerStateData.CanAffordBuyingTourTickets())
			{
				GameDataManager.Instance.PlayerStateData.RefillTourTickets();
				Close();
			}
			else
			{
				Close();
				OpenNotEnoughCashModal();
			}
			break;
		}

		// Reached after a refill and also after the cash modal was opened.
		if (confirmCallback != null)
			confirmCallback();
	}

	void OpenNotEnoughCashModal()
	{
		Close();
		NotEnoughCashModal.SetModalType(NotEnoughCashModalController.CashModalType.CASH);
		this.ScreenManager.OpenInteractiveElement( NotEnoughCashModal );
	}
}
