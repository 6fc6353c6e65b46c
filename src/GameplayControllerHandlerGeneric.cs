/*
 * Runs one race stage inside a GameplayController (the adapter) and drives it from the adapter's
 * Unity callbacks. Start builds the map, the per-tile arrays, the peloton group, the cyclists and
 * the UI in a fixed order, raising StartingProgress as it goes. Each unpaused frame, Update
 * re-sorts the cyclists front to back, then updates groups, teams and cyclists and advances the
 * race clocks. LateUpdate clears the per-tile arrays, runs the cyclists' late pass and moves the
 * camera and gate notification. Once every cyclist has finished, Update starts the StageFinished
 * coroutine once, which saves career data and tears the scene down over several frames.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System.Linq; 
using FenvaLin.Localization; 
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;

/// <summary> 
/// Generic gameplay handler to sub-class as best fits. At runtime we cannot instantiate GameplayController as needed. <br/> 
/// Compared to original FSM (which is more OOP-pure-like), for timer-based things we do things independent of states: update flow always of controller is the same anyway for different modes. <br/> 
/// See for instance fast-forward speed (though it might have been useful not to have specific functions for each speed in replay vs. in race) 
/// </summary> 
public class GameplayControllerHandlerGeneric
{
	#region Parameters

	/// <summary>
	/// Multiplier applied to Time.deltaTime for race clocks and group regrouping;
	/// ToggleFastForwardingSpeed cycles it through 0.5, 1, 2 and 4.
	/// </summary>
	private float fastForwardingSpeed = 2f;
	/// <summary>
	/// Countdown in seconds, started once every player-team cyclist has finished; when it reaches
	/// zero, Update sets Time.timeScale to 30.
	/// </summary>
	private float etapeFasterFinishTimer = 3f;

	/// <summary>
	/// Controller this handler works for; nearly all race state (map, cyclists, groups, clocks) is
	/// read from and written to it.
	/// </summary>
	protected GameplayController adapter;

	// Timers
	private bool isPaused;
	/// <summary>
	/// Starts at 0, so StageFinished begins on the first Update after adapter.Finished becomes
	/// true.
	/// </summary>
	private float etapeFinishedTimer;
	/// <summary>
	/// Makes sure StageFinished is started only once, even though Update keeps running after the
	/// stage finishes.
	/// </summary>
	private bool etapeFinishHandled;

	/// <summary>When time is faking multiplicator to accelerate gameplay, we still want cyclist's relative positions to be relevant, so we keep track of a base time for first cyclist finishing and the current time now to compare them.</summary>
	private float timeMultiplicatorCache = 1f;

	/// <summary>For times after the first cyclist ends the etape, we want to make time go faster so we track a cache of this script for faster use.</summary>
	private float timeSpaceMultiplicatorCache = 1f;

	/// <summary>
	/// Seconds until the next search for the gate ahead of the camera; reset to 1 after each
	/// search.
	/// </summary>
	private float updateGateAheadNotificationTimer = 1f;
	/// <summary>
	/// Seconds until group notifications refresh; reset to 3.2 after each refresh.
	/// </summary>
	private float updateGroupsNotificationsTimer = 1f;

	/// <summary>
	/// Active cyclists indexed by assigned id; CreateCyclistObject writes slot assignedId, so the
	/// array must exist and be longer than every id used.
	/// </summary>
	protected Cyclist[] cyclistsOrderedById;
	/// <summary>
	/// Cyclists with no GameObject, indexed by the same ids as cyclistsOrderedById; filled by
	/// CreateInactiveCyclistObject.
	/// </summary>
	protected Cyclist[] cyclistsOrderedByIdInactives;
	/// <summary>
	/// These three arrays hold LengthInTiles * 2 * 10 entries each and are zeroed at the start of
	/// every LateUpdate.
	/// </summary>
	public int[] CyclistsAirResistanceBubbleArray = null;
	public int[] CyclistsRoadBlockageArray = null;
	public float[] CyclistsOnRoadVelocityArray = null;
	private int lastHandledMessagesTileForFirstCyclist = 0;
	private int lastHandledMessagesTileForPlayerFirstCyclist = 0;
	private bool finishLineMessageAdded;

	/// <summary>
	/// Localized distance unit, read once in Start and appended to the gate distance text.
	/// </summary>
	private string distanceSuffixCache;

	/// <summary>The <see cref="Gate"/> (if any) currently getting a reference as next-gate notification.</summary>
	private Gate gateAheadReferenceForNotification;

	/// <summary>The <see cref="Group"/> followed by the camera when group notifications were last updated.</summary>
	private Group cameraFollowedGroupForNotification;

	/// <summary>
	/// Counts down in fast-forwarded time; the groups are rebuilt when it reaches zero.
	/// </summary>
	private float groupUpdateTimer;

	#endregion

	#region Life Cycle

	/// <summary>
	/// Only stores the controller; nothing else is ready until Start runs.
	/// </summary>
	public GameplayControllerHandlerGeneric (GameplayController _adapter)
	{
		this.adapter = _adapter;
	}

	/// <summary>
	/// Set once, when the player's team has all finished before the race ends, and never cleared.
	/// </summary>
	public bool EtapeFasterFinishTriggered { get; private set; }

	/// <summary>
	/// Loading fraction from 0 to 0.7, raised after each step of Start.
	/// </summary>
	public float StartingProgress { get; protected set; }

	/// <summary>
	/// Becomes true on the first Update call.
	/// </summary>
	public bool EverythingLoaded { get; protected set; }

	/// <summary>
	/// Order matters: the map must exist before the per-tile arrays, which are sized from its
	/// length, and the peloton must be Groups[0] before InstantiateCyclistsAndTeams, because
	/// CreateCyclistObject puts each cyclist into Groups[0].
	/// </summary>
	public virtual void Start ()
	{
		adapter.StartTime = Time.time;
		if(adapter.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge) {
			// Moves StartTime earlier by a fixed offset plus a random whole number from 0 to 99
			// (Range's int max is exclusive), so GetCurrentRaceTime starts above zero.
			adapter.StartTime = Time.time - 15132 - UnityEngine.Random.Range(0, 100); 
		}
		// Both clocks start at the current time and are advanced by Update, so at first their
		// difference from each other is zero.
		adapter.TimeOfFirstRiderFinished = Time.time;
		adapter.EndTime = Time.time; 
		StartingProgress = 0.08f;

		adapter.Map = MapBuilder.CreateMap(adapter.GetCorrectEtapeData(), adapter.GetEtapeMapFileText());
		StartingProgress = 0.16f;

		// Example: a map of 100 tiles gives 100 * 2 * 10 = 2000 entries per array.
		CyclistsAirResistanceBubbleArray = new int[adapter.Map.LengthInTiles *2* 10];
		CyclistsRoadBlockageArray = new int[adapter.Map.LengthInTiles *2* 10];
		CyclistsOnRoadVelocityArray = new float[adapter.Map.LengthInTiles *2* 10];
		for (int i = 0; i < adapter.Map.LengthInTiles *2* 10; i++)
		{
			CyclistsAirResistanceBubbleArray[i] = 0;
			CyclistsRoadBlockageArray[i] = 0;
			CyclistsOnRoadVelocityArray[i] = 0;
		}
		
		StartingProgress = 0.24f;

		adapter.Map.ResetGates();
		StartingProgress = 0.32f;

		adapter.Groups.Add(new Group(adapter.Map.LengthInTiles, GroupType.PELOTON));
		adapter.Peloton = adapter.Groups[0];
		StartingProgress = 0.4f;

		InstantiateCyclistsAndTeams();
		StartingProgress = 0.48f;
		GameObject uIGameObject = UnityEngine.Object.Instantiate<GameObject>(adapter.GameplayUIPrefab);
		uIGameObject.name = "GameplayUI";
		StartingProgress = 0.56f;

		// Cached so GetCurrentRaceTime, the gate distance and group time gaps avoid reading etape
		// data every frame.
		timeMultiplicatorCache = adapter.Map.EtapeData.StaticData.TimeFakingMultiplicator;
		timeSpaceMultiplicatorCache = adapter.Map.EtapeData.StaticData.TimeSpaceContinuumCurvatureParam;

		distanceSuffixCache = LocalizationManager.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");

		StartingProgress = 0.7f;

		// Static value shared by every race, so it is cleared here and again in StageFinished.
		GroupManager.CyclistsGroupFinishTime = 0f;
	}

	/// <summary>
	/// Switches to the in-game music only after the stop call's completion callback runs, then
	/// recenters the object that parents all created cyclists.
	/// </summary>
	public virtual void StartGame ()
	{
		Singleton<SoundManager>.Instance.StopAllMusics(0f, () => 
		{ 
			Singleton<SoundManager>.Instance.PlayMusic("INGAME_MUSIC", true, 0.5f); 
		});
		if (adapter.Cyclists != null && adapter.Cyclists.Count > 0)
		{
			// All cyclists made by CreateCyclistObject share this parent, so this resets the whole
			// cyclist container.
			adapter.Cyclists[0].transform.parent.localPosition = Vector3.zero;
		}
		GameplayUI.Instance.BottomUI.GameStarted(true);
	}

	public virtual void Update ()
	{
		EverythingLoaded = true;
		
		// Simulation runs only while the race has started, is not paused and has not finished; the
		// finish checks below run regardless.
		if(!IsPaused() && !adapter.Finished && adapter.Started == true)
		{
			// Sorting by x descending puts the front-most rider at index 0; the lookup of
			// Cyclists[0] below and group updates rely on this order.
			adapter.Cyclists = adapter.Cyclists.OrderByDescending(c => c.Position.x).ToList();
			adapter.PlayerCyclists = adapter.PlayerCyclists.OrderByDescending (c => c.Position.x).ToList();
		
			UpdateGroups ();
			UpdateVirtualTimeRanking(false);
			
			UpdateShownCyclistNames();
			
			UpdateTeams();
			UpdateCyclists();
			UpdateSounds();

			// Clocks advance in fast-forwarded time: at speed 2, a 0.02 s frame adds 0.04 s to
			// EndTime.
			float deltaTime = Time.deltaTime * adapter.GetFastForwardingSpeed();
			adapter.EndTime += deltaTime;

			// TimeOfFirstRiderFinished keeps pace with EndTime until the front rider finishes,
			// then stops, so EndTime minus it measures time since the first finish.
			if(!adapter.Cyclists[0].Finished)
			{
				adapter.TimeOfFirstRiderFinished += deltaTime;
			}
		}
	
		if (adapter.Finished)
		{
			// Undoes the 30x time scale that the faster-finish branch may have set.
			Time.timeScale = 1f;
			etapeFinishedTimer -= Time.deltaTime;
			if (etapeFinishedTimer <= 0f && !etapeFinishHandled)
			{
				etapeFinishHandled = true;
				Coroutiner.StartCoroutine(StageFinished());
			}
		}
		else if (adapter.PlayerLeader.Team.EveryoneFinished())
		{
			if (!EtapeFasterFinishTriggered)
			{
				GameplayUI.Instance.BottomUI.ShowFade(etapeFasterFinishTimer);
				EtapeFasterFinishTriggered = true;
			}
			if (etapeFasterFinishTimer > 0f)
			{
				etapeFasterFinishTimer -= Time.deltaTime;
				if (etapeFasterFinishTimer <= 0f)
				{
					Time.timeScale = 30f;
				}
			}
		}
	}

	public virtual void LateUpdate ()
	{
		for (int i = 0; i < CyclistsAirResistanceBubbleArray.Length; i++)
		{
			CyclistsAirResistanceBubbleArray[i] = 0;
		}
		for (int i = 0; i < CyclistsRoadBlockageArray.Length; i++)
		{
			CyclistsRoadBlockageArray[i] = 0;
		}
		for (int i = 0; i < CyclistsOnRoadVelocityArray.Length; i++)
		{
			CyclistsOnRoadVelocityArray[i] = 0;
		}

		if (!IsPaused() && !adapter.Finished)
		{
			LateUpdateCyclists();
		}

		UpdateCameraPosition();
	}

	public virtual void OnDestroy ()
	{
		
	}

	#endregion

	#region Getters & Setters

	/// <summary>
	/// Never returns null while Cyclists[0] exists: an empty active slot falls back to the inactive
	/// slot (if allowed) and then to Cyclists[0]; an out-of-range id asserts and returns
	/// Cyclists[0].
	/// </summary>
	public virtual Cyclist GetCyclistById (int id, bool tryFindInactives = false)
	{
		if (id >= 0 && cyclistsOrderedById.Length > id && cyclistsOrderedById[id] == null)
		{
			if(tryFindInactives) {
				return cyclistsOrderedByIdInactives[id] ?? adapter.Cyclists[0];
			} else {
				Helpers.AssertError(false, "GameplayControllerHandlerGeneric::GetCyclistById - no cyclist with such id: " + id);
				return adapter.Cyclists[0];
			}
		}
		else if (id >= 0 && cyclistsOrderedById.Length > id && cyclistsOrderedById[id] != null)
		{
			return cyclistsOrderedById[id];
		}
		Helpers.AssertError(false, "GameplayControllerHandlerGeneric::GetCyclistById - no cyclist with such id: " + id);
		return adapter.Cyclists[0];
	}

	/// <summary>
	/// Searches active cyclists first, then inactive ones, comparing Data with ==; returns null if
	/// neither array has a match.
	/// </summary>
	public virtual Cyclist GetCyclistByData(CyclistData data)
	{
		for (int i = 0; i < cyclistsOrderedById.Length; i++)
		{
			if (cyclistsOrderedById[i] != null && cyclistsOrderedById[i].Data == data)
			{
				return cyclistsOrderedById[i];
			}
		}

		for (int i = 0; i < cyclistsOrderedByIdInactives.Length; i++)
		{
			if (cyclistsOrderedByIdInactives[i] != null && cyclistsOrderedByIdInactives[i].Data == data)
			{
				return cyclistsOrderedByIdInactives[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Race time is the time up to the first finish times timeMultiplicatorCache, plus time since
	/// then times both multipliers. Example: start 10, first finish 110, end 130, multipliers 2 and
	/// 3: 100*2 + 20*2*3 = 320, and MoraleUsageBlocked is true since 320 &lt; 420.
	/// </summary>
	public virtual float GetCurrentRaceTime ()
	{
		float raceTime = 0f;

		raceTime += (adapter.TimeOfFirstRiderFinished - adapter.StartTime) * timeMultiplicatorCache;
		raceTime += (adapter.EndTime - adapter.TimeOfFirstRiderFinished) * timeMultiplicatorCache * timeSpaceMultiplicatorCache;
		adapter.MoraleUsageBlocked = raceTime < 420f;

		return raceTime;
	}
	#endregion

	#region Pause Region
	public virtual bool IsPaused ()
	{
		return isPaused;
	}

	/// <summary>
	/// Same as PauseWithoutUI, plus the pause UI is updated to match.
	/// </summary>
	public virtual void Pause (bool pause = true)
	{
		PauseWithoutUI(pause);
		GameplayUI.Instance.BottomUI.HandlePauseUI(isPaused);
	}

	/// <summary>
	/// While paused, timeScale is set very close to zero rather than to zero; unpausing restores 1
	/// and so cancels the 30x faster finish.
	/// </summary>
	public virtual void PauseWithoutUI (bool pause = true)
	{
		isPaused = pause;
		if (isPaused)
		{
			Time.timeScale = 0.0000001f;
		}
		else
		{
			Time.timeScale = 1f;
		}
	}

	public virtual float GetFastForwardingSpeed ()
	{
		return fastForwardingSpeed;
	}

	public virtual void SetFastForwardingSpeed (float value)
	{
		fastForwardingSpeed = value;
	}

	/// <summary>
	/// Cycles 0.5 -&gt; 1 -&gt; 2 -&gt; 4 -&gt; 0.5; the ranges allow for float error, and any
	/// value outside them (for example 3) goes to 0.5.
	/// </summary>
	public virtual void ToggleFastForwardingSpeed ()
	{
		if (fastForwardingSpeed < 0.9f)
		{
			fastForwardingSpeed = 1f;
		}
		else if (fastForwardingSpeed > 0.9f && fastForwardingSpeed < 1.1f)
		{
			fastForwardingSpeed = 2f;
		}
		else if (fastForwardingSpeed > 1.9f && fastForwardingSpeed < 2.1f)
		{
			fastForwardingSpeed = 4f;
		}		
		else 
		{
			fastForwardingSpeed = 0.5f;
		}
	}

	#endregion

	#region Cyclists and teams

	/// <summary>
	/// Creates a cyclist with no GameObject, marked IsFake, and stores it only in the inactive
	/// array (and in PlayerCyclists for the player); it joins no group and is not in
	/// adapter.Cyclists, so Update never updates it.
	/// </summary>
	protected Cyclist CreateInactiveCyclistObject(CyclistData cyclistData, int assignedId, bool playerCyclist)
	{
		Cyclist cyclist = null;
		if (playerCyclist)
		{
			cyclist = new CyclistPlayer();
			cyclist.IsFake = true;
			adapter.PlayerCyclists.Add(cyclist);
			// Every leader passed in replaces PlayerLeader, so the last leader created wins.
			adapter.PlayerLeader = cyclistData.IsLeader() ? cyclist : adapter.PlayerLeader;
		}
		else
		{
			cyclist = new CyclistNPC();
			cyclist.IsFake = true;
		}

		cyclist.Data = cyclistData;
		cyclist.SetAssignedId(assignedId);

		cyclistsOrderedByIdInactives[assignedId] = cyclist;

		return cyclist;
	}
		
	/// <summary>
	/// Creates the scene object under cyclistsParent and registers the cyclist in the peloton
	/// (Groups[0]), in adapter.Cyclists and in the by-id array; Start must already have created the
	/// peloton.
	/// </summary>
	protected Cyclist CreateCyclistObject (CyclistData cyclistData, GameObject cyclistsParent, int assignedId, bool playerCyclist)
	{
		GameObject cyclistObject = UnityEngine.Object.Instantiate<GameObject>(adapter.CyclistPrefab);
		cyclistObject.name = (playerCyclist ? "(P) " : string.Empty) + "Cyclist - (" + cyclistData.TeamData.Name + ") - " + cyclistData.StaticData.Name;
		cyclistObject.transform.parent = cyclistsParent.transform;
		Cyclist cyclist = null;
		if (playerCyclist)
		{
			cyclist = cyclistObject.AddComponent<CyclistPlayer>();
			adapter.PlayerCyclists.Add(cyclist);
			adapter.PlayerLeader = cyclistData.IsLeader() ? cyclist : adapter.PlayerLeader;
		}
		else
		{
			cyclist = cyclistObject.AddComponent<CyclistNPC>();
		}
		cyclist.Data = cyclistData;
		cyclist.SetAssignedId(assignedId);
		cyclist.Group = adapter.Groups[0];
		adapter.Groups[0].Cyclists.Add(cyclist);
		adapter.Cyclists.Add(cyclist);
		cyclistsOrderedById[assignedId] = cyclist;

		return cyclist;
	}

	protected virtual void InstantiateCyclistsAndTeams ()
	{
		
	}

	protected virtual void SetStartPositionOfCyclists ()
	{
		
	}
	#endregion

	#region UI Region
	protected virtual void UpdateShownCyclistNames()
	{
	}

	/// <summary>
	/// Called every LateUpdate, even when paused, so the camera keeps updating.
	/// </summary>
	protected virtual void UpdateCameraPosition ()
	{
		if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
		{
			adapter.GameCamera.Update ();

			updateGateAheadNotificationTimer -= Time.deltaTime;
			if (updateGateAheadNotificationTimer <= 0f)
			{
				updateGateAheadNotificationTimer = 1f;
				// Takes the first gate in list order that lies past the camera's x, or null if
				// there is none.
				gateAheadReferenceForNotification = GameplayController.Instance.Map.Gates.Find(g => g.Position.x > adapter.GameCamera.Position.x);
			}

			if (gateAheadReferenceForNotification != null)
			{
				// Example: camera x 100, view width 40 gives a middle of 120; a gate at 130 is 10
				// scene units away; at 50 scene units per km and curvature 1 that is 0.2 km, shown
				// as "0.20" plus the suffix.
				float cameraMiddleInScene = adapter.GameCamera.Position.x + (MapHelpers.GetCameraViewInSceneValue () * 0.5f);
				float distanceGateToCameraFocusInScene = gateAheadReferenceForNotification.Position.x - cameraMiddleInScene;
				float distanceGateToCameraFocusInKlicks = distanceGateToCameraFocusInScene / GameplayController.Instance.Map.SceneValuePerKM * timeSpaceMultiplicatorCache;
				// The bubble appears only while the gate is ahead of the view's middle and less
				// than half a kilometre away.
				if (distanceGateToCameraFocusInKlicks > 0f && distanceGateToCameraFocusInKlicks < 0.5f)
				{
					string distanceToGateText = Helpers.KilometersInMilesIfNecessary(distanceGateToCameraFocusInKlicks).ToString ("0.00") + " " + distanceSuffixCache;
					GameplayUI.Instance.InfoBubbles.ShowGateNotification (distanceToGateText, LocalizationManager.Instance.GetLocalizedString ("ID_GATE_NOTIFICATION_BUBBLE_TEXT"), null);
				}
			}
		}
	}

	/// <summary>Updates groups data and groups objects maintenance (e.g. breakaway created, breakaway destroyed)</summary>
	protected virtual void UpdateGroups ()
	{
		// The timer runs in fast-forwarded time, so at speed 4 regrouping happens every 0.25 real
		// seconds.
		groupUpdateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed ();
		if (groupUpdateTimer <= 0f)
		{
			// In the tutorial it adds 0, so the timer stays at or below zero and groups are
			// rebuilt every frame.
			groupUpdateTimer += GameplayController.Instance.IsTutorial ? 0f:1f;

			adapter.Groups = GroupManager.UpdateGroups (adapter.Groups, adapter.Cyclists);
			// Peloton becomes null if the rebuilt list has no PELOTON group.
			adapter.Peloton = adapter.Groups.Find (g => g.Type == GroupType.PELOTON);
		}

		float raceTime = GameplayController.Instance.GetCurrentRaceTime ();
		for (int i = 0; i < adapter.Groups.Count; i++)
		{
			if (adapter.Groups[i].Cyclists.Count > 0)
			{
				adapter.Groups[i].UpdateVelocity ();
				// Intermediate times are recorded at the tile of each group's first listed
				// cyclist, using this frame's race time.
				adapter.Groups[i].UpdateIntermediateTimes(adapter.Groups[i].Cyclists[0].GetCurrentTile(), raceTime);
			}
		}

		updateGroupsNotificationsTimer -= Time.deltaTime;
		// Refreshes every 3.2 s, or at once when the camera moves to a cyclist in another group.
		if (updateGroupsNotificationsTimer <= 0f || cameraFollowedGroupForNotification != adapter.GameCamera.CameraFollowedCyclist.Group)
		{
			updateGroupsNotificationsTimer = 3.2f;
			cameraFollowedGroupForNotification = adapter.GameCamera.CameraFollowedCyclist.Group;

			Group cameraFocusGroup = adapter.GameCamera.CameraFollowedCyclist.Group;
			int cameraFocusGroupIndex = adapter.Groups.IndexOf(cameraFocusGroup);
			// On the lower-index side, the adjacent group gets the close bubble; the far bubble
			// goes to the first unfinished group before it, else Groups[0]. Finished targets hide
			// their bubble.
			if (cameraFocusGroupIndex > 0)
			{
				Group behindGroup = adapter.Groups[cameraFocusGroupIndex - 1];
				Group leadingGroup = adapter.Groups[0];
				for (int i = 0; i < cameraFocusGroupIndex - 1; i++)
				{
					Group g = adapter.Groups[i];
					if (!g.AllCyclistsFinished())
					{
						leadingGroup = g;
						break;
					}
				}

				if (behindGroup.AllCyclistsFinished())
				{
					GameplayUI.Instance.InfoBubbles.HideCloseGroupNotification(false);
				}
				else
				{
					ShowGroupNotification(cameraFocusGroup, behindGroup, true);
				}

				// If the far choice is the close group itself, or already finished, the far bubble
				// is hidden instead.
				if (behindGroup != leadingGroup && !leadingGroup.AllCyclistsFinished())
				{
					ShowGroupNotification(cameraFocusGroup, leadingGroup, false);
				}
				else
				{
					GameplayUI.Instance.InfoBubbles.HideFarGroupNotification(false);
				}
			}
			else
			{
				GameplayUI.Instance.InfoBubbles.HideCloseGroupNotification(false);
				GameplayUI.Instance.InfoBubbles.HideFarGroupNotification(false);
			}

			// On the higher-index side, the adjacent group gets the close bubble and the last
			// group gets the far one, unless they are the same group. If the followed group is
			// missing, IndexOf gives -1, so both lower-side bubbles are hidden and Groups[0]
			// becomes the close group here.
			if (cameraFocusGroupIndex < adapter.Groups.Count - 1)
			{
				Group frontGroup = adapter.Groups[cameraFocusGroupIndex + 1];
				Group lastingGroup = adapter.Groups[adapter.Groups.Count - 1];

				ShowGroupNotification(cameraFocusGroup, frontGroup, true);

				if (frontGroup != lastingGroup)
				{
					ShowGroupNotification(cameraFocusGroup, lastingGroup, false);
				}
				else
				{
					GameplayUI.Instance.InfoBubbles.HideFarGroupNotification(true);
				}
			}
			else
			{
				GameplayUI.Instance.InfoBubbles.HideCloseGroupNotification(true);
				GameplayUI.Instance.InfoBubbles.HideFarGroupNotification(true);
			}
		}
	}

	/// <summary>
	/// Compares the two groups' intermediate times at the tile of whichever group has the smaller
	/// GroupBegining, so both are measured at a point each has reached.
	/// </summary>
	private void ShowGroupNotification(Group currentGroup, Group otherGroup, bool closeGroup)
	{
		int previousTile = currentGroup.GroupBegining > otherGroup.GroupBegining ? otherGroup.CurrentTileCalculatingIntermediateTimes : currentGroup.CurrentTileCalculatingIntermediateTimes;

		float currentGroupIntermediateTime = currentGroup.GetIntermediateTime (previousTile);
		float otherGroupIntermediateTime = otherGroup.GetIntermediateTime (previousTile);

		float timeDifrence = currentGroupIntermediateTime - otherGroupIntermediateTime;
		timeDifrence *= timeSpaceMultiplicatorCache;

		// Example: a gap of -95.4 s at curvature 1 gives minutes 1 and seconds 35, shown as
		// "1'35''"; the sign is dropped.
		int minutes = Mathf.FloorToInt (Mathf.Abs (timeDifrence) / 60f);
		int seconds = Mathf.FloorToInt (Mathf.Abs (timeDifrence)) % 60;

		string timeDifrenceTxt = minutes + "'" + seconds + "''";

		// A group type not in the switch leaves the key empty.
		string otherGroupName = string.Empty;
		switch (otherGroup.Type)
		{
			case GroupType.ECHAPE:
				otherGroupName = "ID_GROUP_NAME_ECHAPE";
				break;
			case GroupType.FOLLOWERS:
				otherGroupName = "ID_GROUP_NAME_FOLLOWERS";
				break;
			case GroupType.PELOTON:
				otherGroupName = "ID_GROUP_NAME_PELOTON";
				break;
			case GroupType.LAGGERS:
				otherGroupName = "ID_GROUP_NAME_LAGGERS";
				break;
		}

		bool isMountainEtape = adapter.Map.EtapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN;
		JerseyType jerseyWorn = JerseyType.UNKNOWN_JERSEY;
		// Priority: time-ranking jersey, then sprint (shown as mountain on mountain stages when a
		// mountain wearer is also present), then mountain, then additional; none leaves
		// UNKNOWN_JERSEY.
		if (otherGroup.Cyclists.Find(c => c.Data.IsTimeRankingJerseyWearer) != null)
		{
			jerseyWorn = JerseyType.TIME_RANKING_JERSEY;
		}
		else if (otherGroup.Cyclists.Find(c => c.Data.IsSprintRankingJerseyWearer) != null)
		{
			jerseyWorn = isMountainEtape && otherGroup.Cyclists.Find(c => c.Data.IsMountainRankingJerseyWearer) != null ? JerseyType.MOUNTAIN_RANKING_JERSEY : JerseyType.SPRINT_RANKING_JERSEY;
		}
		else if (otherGroup.Cyclists.Find(c => c.Data.IsMountainRankingJerseyWearer) != null)
		{
			jerseyWorn = JerseyType.MOUNTAIN_RANKING_JERSEY;
		}
		else if (otherGroup.Cyclists.Find(c => c.Data.IsAdditionalRankingJerseyWearer) != null)
		{
			jerseyWorn = JerseyType.ADDITIONAL_RANKING_JERSEY;
		}

		// The side depends on which group has the larger GroupBegining.
		bool showLeft = currentGroup.GroupBegining > otherGroup.GroupBegining;
		// Runs when the bubble is used, and then follows the other group's current first cyclist,
		// if it has any cyclists left.
		System.Action goTo = () =>
		{
			if (otherGroup != null && otherGroup.Cyclists.Count > 0)
			{
				GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(otherGroup.Cyclists[0], otherGroup.Cyclists[0].IsPlayerCyclist, true);
			}
		};

		if (closeGroup)
		{
			GameplayUI.Instance.InfoBubbles.ShowCloseGroupNotification(timeDifrenceTxt, LocalizationManager.Instance.GetLocalizedString (otherGroupName), jerseyWorn == JerseyType.UNKNOWN_JERSEY, jerseyWorn, showLeft, goTo);
		}
		else
		{
			GameplayUI.Instance.InfoBubbles.ShowFarGroupNotification(timeDifrenceTxt, LocalizationManager.Instance.GetLocalizedString (otherGroupName), jerseyWorn == JerseyType.UNKNOWN_JERSEY, jerseyWorn, showLeft, goTo);
		}
	}

	protected virtual void UpdateTeams ()
	{
		if (!adapter.Finished)
		{
			for (int i = 0; i < adapter.Teams.Count; i++)
			{
				adapter.Teams[i].Update();
			}
		}
	}
	#endregion

	/// <summary>
	/// Sets adapter.Finished once every cyclist reports Finished after its update; with no cyclists
	/// the flag is set at once.
	/// </summary>
	protected virtual void UpdateCyclists ()
	{
		if (!adapter.Finished)
		{
			bool allCyclistsFinished = true;
			for (int i = 0; i < adapter.Cyclists.Count; i++)
			{
				adapter.Cyclists[i].UpdateCyclist();
				allCyclistsFinished = adapter.Cyclists[i].Finished && allCyclistsFinished;
			}
			if (allCyclistsFinished)
			{
				adapter.Finished = true;
			}
		}
	}

	protected virtual void LateUpdateCyclists ()
	{
		if (!adapter.Finished)
		{
			for (int i = 0; i < adapter.Cyclists.Count; i++)
			{
				adapter.Cyclists[i].LateUpdateCyclist();
			}
		}
	}

	protected virtual void UpdateVirtualTimeRanking(bool force)
	{
		
	}

	protected virtual void UpdateSounds ()
	{
		
	}

	protected virtual void SetSceneToLoadAfterStageFinished ()
	{
		
	}

	/// <summary>
	/// Spread over several frames by the yields: career progress and saving first, then prefab
	/// release, then camera stop and garbage collection, then the continue button, then analytics.
	/// </summary>
	protected virtual System.Collections.IEnumerator StageFinished ()
	{
		GroupManager.CyclistsGroupFinishTime = 0f;

		// The player counts as winner only if the first entry of a non-empty time ranking is a
		// player cyclist.
		bool playerWon = StatisticsHelper.Instance != null && StatisticsHelper.Instance.TimeRanking != null && StatisticsHelper.Instance.TimeRanking.Length > 0 ? StatisticsHelper.Instance.TimeRanking[0].IsPlayerCyclist : false;

		if (GameplayController.Instance.IsMultiplayer == false && GameplayController.Instance.IsTutorial == false)
		{
			CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
			competition.UnlockNextEtapeIfNeeded(adapter.Map.EtapeData.StaticData.EtapeId, adapter.Map.EtapeData.StaticData.EtapeNumber);
		}

		// When performance mode is on, only non-player teams have their inactive cyclists' values
		// calculated and finished.
		if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial && Controller.Instance.ShouldOptimizePerformance)
		{
			List<Team> allTeams = GameplayController.Instance.Teams;
			for (var i = 0; i < allTeams.Count; ++i)
			{
				Team t = allTeams[i];
				if (!t.Data.IsPlayerTeam)
				{
					t.CalculateValuesForInactives();

					for (int y = 0; y < t.InactiveCyclists.Count; y++)
					{
						t.InactiveCyclists[y].StageFinished(GameplayController.Instance.IsMultiplayer);
					}
				}
			}
		}

		// Hides the road, the first plane and the shared cyclist parent; later steps still use the
		// map data.
		adapter.Map.RoadParent.SetActive(false);
		adapter.Map.FirstPlaneParent.SetActive(false);
		adapter.Cyclists[0].transform.parent.gameObject.SetActive(false);

		if (GameplayController.Instance.IsMultiplayer == false && GameplayController.Instance.IsTutorial == false)
		{
			HandlingCyclistJerseys();
			HandlingEnergyAtStageEnd();
			HandlingSocial();

			// Turned off here, while Quit turns it on, under the same condition.
			if (GameplayController.Instance.MoraleFirstTimeUsedPopupShown && !GameplayController.Instance.IsTutorial)
			{
				Singleton<PlayerProfile>.Instance.SetMoraleIngameShown(false);
			}

			Singleton<PlayerProfile>.Instance.SavePlayerStateData();
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().SaveDynamicData();
		}
		yield return null;

		for (int i = 0; i < Singleton<GameDataManager>.Instance.AvailableEnvironments.Count; i++)
		{
			Singleton<PrefabDatabase>.Instance.RemovePrefab("MapSpritesReferences_" + Singleton<GameDataManager>.Instance.AvailableEnvironments[i]);
		}
		yield return null;

		adapter.GameCamera.Stop();
		System.GC.Collect();

		if (GameplayUI.Instance != null && GameplayUI.Instance.ResultScreen != null && GameplayUI.Instance.ResultScreen.ContinueButton != null)
		{
			GameplayUI.Instance.ResultScreen.ContinueButton.gameObject.SetActive(true);
		}
		yield return null;
		
		adapter.SendAnalytics ("Finish");
		if (playerWon){
			adapter.SendAnalytics ("Win");
		}
	}

	/// <summary>
	/// Unpauses first, which resets timeScale to 1 before leaving the scene.
	/// </summary>
	public virtual void Quit ()
	{
		GameplayController.Instance.Pause(false);
		if (adapter != null && adapter.Map != null)
		{
			adapter.Map = null;
		}
		for (int i = 0; i < Singleton<GameDataManager>.Instance.AvailableEnvironments.Count; i++)
		{
			Singleton<PrefabDatabase>.Instance.RemovePrefab("MapSpritesReferences_" + Singleton<GameDataManager>.Instance.AvailableEnvironments[i]);
		}
		if (GameplayController.Instance.MoraleFirstTimeUsedPopupShown && !GameplayController.Instance.IsTutorial)
		{
			Singleton<PlayerProfile>.Instance.SetMoraleIngameShown(true);
		}
		// Stops *all* sounds so we are cracking down on no sound leftovers in any level of hierarchy in gameplay scene.
		Singleton<SoundManager>.Instance.StopAllMusics (0f, null);

		SceneRedirector.LoadScene("MainMenu", "menu-scene");
	}

	protected virtual void HandlingCyclistJerseys ()
	{
		
	}

	/// <summary>
	/// Raises every tour cyclist's energy to at least 5000 (3200 becomes 5000, 7000 stays), then
	/// refills the team energy pool. Non-player teams have their energy assigned automatically for
	/// the current etape.
	/// </summary>
	protected virtual void HandlingEnergyAtStageEnd ()
	{
		CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

		for (int k = 0; k < competition.TourCyclists.Count; k++)
		{
			if (competition.TourCyclists[k].Energy < 5000f)
			{
				competition.TourCyclists[k].Energy = 5000f;
			}
		}

		competition.EnergyPointsAvailable = Globals.OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM;

		foreach (TeamData team in competition.TourTeams)
		{
			if (team.IsPlayerTeam == false)
			{
				CyclistConditionHandler.AutoAssignCyclistEnergy(team, adapter.Map.EtapeData, Globals.OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM);
			}
		}
	}

	protected virtual void HandlingObjectives ()
	{

	}

	private void HandlingSocial ()
	{
	}

	public virtual void TutorialActionDone ()
	{
	}
}
