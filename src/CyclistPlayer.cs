/*
 * Player cyclist: it marks itself as the player before base setup, points the camera at itself,
 * and adds point animations and summit sounds when it passes gates.
 */
using UnityEngine;

public class CyclistPlayer : Cyclist
{
	/// <summary>
	/// Must run before base.Awake so that AssignStrategyHandler takes the player path.
	/// </summary>
	protected override void Awake()
	{
		IsPlayerCyclist = true;
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// If the camera's followed cyclist shares this Data, the camera is switched to follow this
		// instance.
		if (GameplayController.Instance.GameCamera.CameraFollowedCyclist.Data == this.Data)
		{
			GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(this, true, false);
		}
	}

	public override void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints)
	{
		base.OnGatePassed(gateData, rank, aquiredMountainPoints, aquiredSprintPoints);
		// Mountain gates show the mountain points earned; all other gates show the sprint points.
		cyclistAnimationHandler.ShowPointsAquiredAnimation(gateData.StaticData.Type, gateData.StaticData.IsMountainGate() ? aquiredMountainPoints : aquiredSprintPoints);
		cyclistSoundsHandler.PlaySoundForPassingSummitByPlayer(gateData, aquiredMountainPoints);
	}
}
