/*
 * Shows an approaching-gate notification for a mountain or sprint gate, at most once per tile
 * position. It plays the animation, sets a default icon or an atlas icon for mountain categories,
 * drops fast-forward speed back to 1 and may stop the particles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;

public class InGameApproachingGateNotificationController : MonoBehaviour
{
	#region inspector
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Sprite defaultIcon;

	[SerializeField]
	private Animator animator;
	
	[SerializeField]
	private CanvasParticleEmitter particles;
	#endregion inspector
	
    #region private
	/// <summary>
	/// Highest tile already notified; -1 lets a gate at tile 0 through, while later gates at the
	/// same or a lower tile are ignored.
	/// </summary>
	private int gatesHandledForTile = -1;
    #endregion private
	
	public void ShowNotification(EtapeGateData forGate)
	{
		if (forGate != null && forGate.StaticData != null && gatesHandledForTile < forGate.StaticData.TilePosition)
		{
			if (forGate.StaticData.IsMountainGate() || forGate.StaticData.IsSprintGate())
			{
				gatesHandledForTile = forGate.StaticData.TilePosition;
				
				animator.Play("ApproachingGate");				
				// Reset first so a sprint gate, which gets no atlas icon, does not keep an earlier
				// mountain icon.
				icon.sprite = defaultIcon;
				
				string atlasName = (int)GameplayController.Instance.CompetitionType == 0 ? "minimapgates-fenvalin" : "minimapgates-lv";
				string iconName = null;
				switch (forGate.StaticData.Type)
				{
				case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
					iconName = "4"; break;
				case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
					iconName = "3"; break;
				case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
					iconName = "2"; break;
				case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
					iconName = "1"; break;
				case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
					iconName = "5"; break;
				}
				
				if (iconName != null)
				{
					SpriteLoader.LoadSprite(icon, atlasName, iconName, false);
				}
				
				// Any speed above 1 is reset to normal, and the label is refreshed to match.
				if (GameplayController.Instance.GetFastForwardingSpeed() > 1.0f)
				{
					GameplayController.Instance.SetFastForwardingSpeed(1.0f);
					GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
				}
				
				if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
				{
					particles.StopEmitter();
				}
			}
		}
	}
}
