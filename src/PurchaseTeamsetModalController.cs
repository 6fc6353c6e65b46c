/*
 * Modal controller that adds nothing beyond the base startup.
 */
using UnityEngine;
using TMPro;
using FenvaLin.Localization;
using DG.Tweening;

public class PurchaseTeamsetModalController : AbstractModalController {
	public override void Start()
	{
		base.Start();
	}
}
