/*
 * Drives the on-screen look of one cyclist: jersey material, sprite animation choice and frame
 * rate, trails, shadow, effort indicator, name labels and particle effects. Setup must run first,
 * because SetupReferences fills the public fields from the cyclist's "Container" child hierarchy
 * and the other setup steps use them. After that, the owner calls Update every frame, which picks
 * an animation from the road ahead, the race state and the cyclist's action, then fades and hides
 * trails and toggles effects. ChangeTrailColor starts a timed trail that UpdateTrail counts down.
 * Performance mode swaps full animations for a simplified outline Animator and SD effects for HD
 * ones.
 */
using UnityEngine;

public class CyclistAnimationHandler
{
	/// <summary>
	/// Used both as the trail's starting opacity and as the countdown value below which UpdateTrail
	/// starts fading the trail.
	/// </summary>
	private const float TRAIL_ALPHA = 0.75f;

	private Cyclist cyclist;

	public CyclistAnimationMain AnimationMain;
	public CyclistAnimationJersey AnimationJersey;
	public Renderer AnimationMainRendererComponent;
	public Renderer AnimationJerseyRendererComponent;
	public GameObject SimplifiedCyclistAnimationParent;
	public Animator SimplifiedCyclistAnimationComponent;
	public SpriteRenderer Shadow;
	public SpriteRenderer EffortIndicator;
	public Shader Shader;
	public SpriteRenderer Trail;
	public SpriteRenderer TrailForMoraleBooster1;
	public SpriteRenderer TrailForMoraleBooster2;
	public GameObject NameLabelsParent;
	public TextMesh NameLabel;
	public TextMesh NameShadowLabel;
	public SpriteRenderer SelectionIndicator;
	public Animation SelectionIndicatorAnimation;
	public CyclistPointsAquiredAnimation CyclistPointsAquiredAnimation;
	public Animation MoraleAnimationSD;
	public ParticleSystem MoraleAnimationHD;
	public ParticleSystem EnergySpendingParticleAnimation;

	/// <summary>
	/// Name of the clip now playing on both sprite layers; UpdateAnimation compares against it so a
	/// clip is only restarted when the choice changes.
	/// </summary>
	private string CurrentAnimation = "common_biker";
	private MapRoadType PreviousTileType;
	private MapRoadType CurrentTileType;
	private float TrailShowTimer;
	/// <summary>
	/// Tile index at which the animation was last re-evaluated; UpdateAnimation does its heavy work
	/// only when the cyclist's tile differs from this.
	/// </summary>
	private int PreviousTileForAnimation;
	private int AnimationFramerate = 10;

	public CyclistAnimationHandler(Cyclist _cyclist)
	{
		cyclist = _cyclist;
	}

	/// <summary>
	/// SetupReferences has to come first, since every later step dereferences the fields it
	/// assigns.
	/// </summary>
	public void Setup()
	{
		SetupReferences();
		SetupCyclistAnimation();
		SetupSimplifiedCyclistAnimation();

		Shadow.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);

		// In multiplayer the label shows the opponent's name, prefixed with "1. " for the team
		// leader; otherwise it shows the cyclist's own static name.
		string cyclistName = (!GameplayController.Instance.IsMultiplayer) ? cyclist.Data.StaticData.Name : (cyclist.Data.IsLeader() ? "1. " : string.Empty) + cyclist.Team.Data.MultiplayerOpponentName;
		NameLabel.text = cyclistName;
		NameShadowLabel.text = cyclistName;
		NameLabel.color = (cyclist.IsPlayerCyclist) ? new Color(1f, 195f / 255f, 0f, 1f) : new Color(1f, 102f / 255f, 0f, 1f);
		// Name labels are only visible for the player's own cyclists.
		NameLabelsParent.gameObject.SetActive(cyclist.IsPlayerCyclist);

		SelectionIndicatorAnimation.wrapMode = WrapMode.PingPong;
		SelectionIndicator.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each lookup assumes the named child exists under "Container"; a renamed or missing child
	/// makes the chained call fail before later fields are set.
	/// </summary>
	private void SetupReferences()
	{
		Transform cyclistTransform = cyclist.transform.FindChild("Container");

		AnimationMain = cyclistTransform.FindChild("Animation").FindChild("Main").GetComponent<CyclistAnimationMain>();
		AnimationJersey = cyclistTransform.FindChild("Animation").FindChild("Jersey").GetComponent<CyclistAnimationJersey>();

		AnimationMainRendererComponent = AnimationMain.GetComponent<Renderer>();
		AnimationJerseyRendererComponent = AnimationJersey.GetComponent<Renderer>();

		SimplifiedCyclistAnimationParent = cyclistTransform.FindChild("Animation").FindChild("Outline").gameObject;
		SimplifiedCyclistAnimationComponent = SimplifiedCyclistAnimationParent.GetComponent<Animator>();

		Shadow = cyclistTransform.FindChild("Shadow").FindChild("Sprite").GetComponent<SpriteRenderer>();
		EffortIndicator = cyclistTransform.FindChild("EffortIndicator").FindChild("Sprite").GetComponent<SpriteRenderer>();

		Transform trail = cyclistTransform.FindChild("TrailsConteiner").FindChild("Trail");
		Trail = trail.FindChild("Sprite0").GetComponent<SpriteRenderer>();
		TrailForMoraleBooster1 = trail.FindChild("Sprite1").GetComponent<SpriteRenderer>();
		TrailForMoraleBooster2 = trail.FindChild("Sprite2").GetComponent<SpriteRenderer>();

		NameLabelsParent = cyclistTransform.FindChild("NameLabelsParent").gameObject;
		NameLabel = NameLabelsParent.transform.FindChild("NameLabel").GetComponent<TextMesh>();
		NameShadowLabel = NameLabelsParent.transform.FindChild("NameShadowLabel").GetComponent<TextMesh>();

		SelectionIndicator = cyclistTransform.FindChild("SelectionIndicator").FindChild("Sprite").GetComponent<SpriteRenderer>();
		SelectionIndicatorAnimation = SelectionIndicator.transform.GetComponent<Animation>();

		CyclistPointsAquiredAnimation = cyclistTransform.FindChild("PointsAquiredAnimation").GetComponent<CyclistPointsAquiredAnimation>();

		MoraleAnimationSD = cyclistTransform.FindChild("TrailsConteiner").GetComponent<Animation>();
		MoraleAnimationHD = cyclistTransform.FindChild("MoraleParticles").GetComponent<ParticleSystem>();

		EnergySpendingParticleAnimation = cyclistTransform.FindChild("EnergySpendingParticleAnimation").GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Jersey choice runs in priority order: time-ranking jersey, mountain jersey (only with
	/// MountainPoints above 0), additional jersey, sprint jersey (only with SprintPoints above 0),
	/// else the team jersey. All special jerseys are off in the tutorial. Accessing
	/// Renderer.material gives this renderer its own material instance, so colour changes affect
	/// only this cyclist.
	/// </summary>
	private void SetupCyclistAnimation()
	{
		if(AnimationMainRendererComponent != null && AnimationJerseyRendererComponent != null)
		{
			CompetitionType type = GameplayController.Instance.CompetitionType;

			if (cyclist.Data.IsTimeRankingJerseyWearer && !GameplayController.Instance.IsTutorial)
			{
				Material m = AnimationJerseyRendererComponent.material;
				m.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
				// The Vuelta rules use a red special jersey; every other competition type uses
				// yellow.
				m.SetColor("_Color1", (type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) ? new Color(1f, 0f, 0f, 1f) : new Color(1f, 1f, 0f, 1f));
			}
			else if (cyclist.Data.IsMountainRankingJerseyWearer && !GameplayController.Instance.IsTutorial && cyclist.Data.MountainPoints > 0)
			{
				Material m = AnimationJersey.GetComponent<Renderer>().material;
				m.mainTexture = Resources.Load((type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) ? "LWF/atlas_pattern_polka_blue" : "LWF/atlas_pattern_polka", typeof(Texture2D)) as Texture2D;
			}
			else if (cyclist.Data.IsAdditionalRankingJerseyWearer && !GameplayController.Instance.IsTutorial)
			{
				Material m = AnimationJersey.GetComponent<Renderer>().material;
				m.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                m.SetColor("_Color1", new Color(0.87f, 0.87f, 0.87f, 1f));
			}
            else if (cyclist.Data.IsSprintRankingJerseyWearer && !GameplayController.Instance.IsTutorial && cyclist.Data.SprintPoints > 0)
			{
                Material m = AnimationJersey.GetComponent<Renderer>().material;
                m.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                m.SetColor("_Color1", new Color(0.24f, 0.82f, 0.3f, 1f));
			}
			else
			{
				Material m = AnimationJersey.GetComponent<Renderer>().material;
				m.shader = Shader = Resources.Load("Shaders/JerseyShader", typeof(Shader)) as Shader;

				JerseyStaticData jerseyData = ((cyclist.Data.TeamData != null && cyclist.Data.TeamData.Jersey != null) ? cyclist.Data.TeamData.Jersey : null);
				// With no team jersey, the jersey with JerseyDataId 23 is used; if that is also
				// absent, pattern 1 and white colours are used.
				jerseyData = (jerseyData != null) ? jerseyData : Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(delegate(JerseyStaticData j) { return j.JerseyDataId == 23; });

				int jerseyPatternId = (jerseyData != null) ? jerseyData.JerseyPatternId : 1;

				// The pattern texture name is built from the pattern id, e.g. id 4 loads
				// "LWF/atlas_pattern_4".
				var patternTexture = Resources.Load("LWF/atlas_pattern_" + jerseyPatternId, typeof(Texture2D)) as Texture2D;
				m.SetTexture("_PatternTex", patternTexture);
				m.SetColor("_Color1", (jerseyData != null) ? jerseyData.JerseyColors[0] : Color.white);
				m.SetColor("_Color2", (jerseyData != null) ? jerseyData.JerseyColors[1] : Color.white);
				m.SetColor("_Color3", (jerseyData != null) ? jerseyData.JerseyColors[2] : Color.white);
			}
		}

		PlayAnimation((GameplayController.Instance.IsTimeTrial ? "special_biker" : "common_biker"));

		// In performance mode, only the player's cyclists keep the full main and jersey animations
		// active.
		AnimationJersey.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
		AnimationMain.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
	}

	/// <summary>
	/// In performance mode the outline Animator plays; otherwise its parent is disabled.
	/// ShowAnimations then decides the final mix: in performance mode the player's cyclists show
	/// full animations and all others show only the outline.
	/// </summary>
	private void SetupSimplifiedCyclistAnimation()
	{
		if(Controller.Instance.ShouldOptimizePerformance)
		{
			SimplifiedCyclistAnimationComponent.Play("CyclistOutlineAnimation");
		}
		else
		{
			SimplifiedCyclistAnimationParent.SetActive(false);
		}

		// Gives each cyclist's outline its own playback speed between 0.8 and 1.2.
		SimplifiedCyclistAnimationComponent.speed = Random.Range(0.8f, 1.2f);
		ShowAnimations(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
	}

	/// <summary>
	/// Restores the values the fields start with. Because PreviousTileForAnimation becomes 0, the
	/// next Update on any other tile re-evaluates the animation.
	/// </summary>
	public void Reset()
	{
		CurrentAnimation = "common_biker";
		PreviousTileType = MapRoadType.FLAT;
		CurrentTileType = MapRoadType.FLAT;
		AnimationFramerate = 10;

		TrailShowTimer = 0f;
		PreviousTileForAnimation = 0;
	}

	public void Update()
	{
		UpdateAnimation();
		UpdateTrail();

		// Both sprite layers follow the main renderer's visibility, so the jersey layer stops
		// updating exactly when the main layer does.
		if(AnimationMain != null && AnimationMainRendererComponent != null)
		{
			AnimationMain.shouldUpdate = AnimationMainRendererComponent.isVisible;
			AnimationJersey.shouldUpdate = AnimationMainRendererComponent.isVisible;
		}
	}

	private void UpdateAnimation()
	{
		// The effort indicator replaces the shadow while approaching a gate. Because this runs
		// every frame, it overrides whatever shadow state Setup or ShowAnimations set.
		int tile = cyclist.GetCurrentTile();

		if(cyclist.IsApproachingAGate())
		{
			EffortIndicator.gameObject.SetActive(true);
			EffortIndicator.color = GetEffortColor();
			Shadow.gameObject.SetActive(false);
		}
		else
		{
			EffortIndicator.gameObject.SetActive(false);
			Shadow.gameObject.SetActive(true);
		}

		if(tile != PreviousTileForAnimation)
		{
			// Saving the old type first means the final else branch keeps the current type
			// unchanged, giving hysteresis against short road changes.
			PreviousTileType = CurrentTileType;

			MapRoadType prev = GameplayController.Instance.Map.GetRoadType(tile - 1);
			MapRoadType current = GameplayController.Instance.Map.GetRoadType(tile);
			MapRoadType next = GameplayController.Instance.Map.GetRoadType(tile + 1);
			MapRoadType nexttonext = GameplayController.Instance.Map.GetRoadType(tile + 2);
			MapRoadType nextnexttonext = GameplayController.Instance.Map.GetRoadType(tile + 3);


			// Smoothing over the next four tiles: a run of four equal tiles is adopted at once,
			// and a single tile unlike both neighbours falls back to the cyclist's average road
			// type. The climbing or downhill clip is left only once none of the four tiles still
			// ascends or descends.
			if(current == next && current == nexttonext && current == nextnexttonext)
			{
				CurrentTileType = current;
			}
			else if(current != prev && current != next)
			{
				CurrentTileType = cyclist.GetCurrentAverageRoadType();
			}
			else if(CurrentAnimation == "acceleration_biker_02" && !MapBuilder.IsTileAscending(current) && !MapBuilder.IsTileAscending(next) && !MapBuilder.IsTileAscending(nexttonext) && !MapBuilder.IsTileAscending(nextnexttonext))
			{
				CurrentTileType = current;
			}
			else if(CurrentAnimation == "downhill_biker" && !MapBuilder.IsTileDescending(current) && !MapBuilder.IsTileDescending(next) && !MapBuilder.IsTileDescending(nexttonext) && !MapBuilder.IsTileDescending(nextnexttonext))
			{
				CurrentTileType = current;
			}
			else
			{
				CurrentTileType = PreviousTileType;
			}

			string cyclistAnimation = "common_biker"; 
			float animationSpeedModifier = 1f;

			if(GameplayController.Instance.IsTimeTrial)
			{
				cyclistAnimation = "special_biker";
			}
			else if(!GameplayController.Instance.IsTimeTrial && !GameplayController.Instance.IsTutorial && tile > GameplayController.Instance.Map.LengthInTiles - 9 && cyclist.Data == GameplayController.Instance.Cyclists[0].Data && GameplayController.Instance.Cyclists[1].GetCurrentTile() < tile - ((GameplayController.Instance.Map.LengthInTiles - tile) / 3))
			{
				cyclistAnimation = "finish_pose_biker";
			}
			else if(cyclist.VirtualEnergy < 100f)
			{
				cyclistAnimation = "uphill_biker";
			}
			else if(CurrentTileType == MapRoadType.HARD_DESC)
			{
				cyclistAnimation = "downhill_biker";
			}
			else
			{
				// Actions not listed keep "common_biker". On an ascending smoothed tile the
				// effortful actions switch to "acceleration_biker_02".
				switch (cyclist.State.GetActionType()) 
				{
					case CyclistActionType.GROUP_SHARE_EFFORT:
					case CyclistActionType.GROUP_SLIPSTREAM:
						cyclistAnimation = MapBuilder.IsTileAscending(CurrentTileType) ? "acceleration_biker_02" : "faster_biker";
						break;

					case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
					case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
					case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
					case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
						cyclistAnimation = "acceleration_biker_01";
						if(MapBuilder.IsTileAscending(CurrentTileType))
						{
							cyclistAnimation = "acceleration_biker_02";
						}
						else if(MapBuilder.IsTileAscending(CurrentTileType))
						{
							cyclistAnimation = "faster_biker";
						}
						break;

					case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
						cyclistAnimation = "fastest_biker";
						if(MapBuilder.IsTileAscending(CurrentTileType))
						{
							cyclistAnimation = "acceleration_biker_02";
						}
						break;

					case CyclistActionType.SPRINTING_CREATE_TRAIN:
					case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
					case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
					case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
						cyclistAnimation = "fastest_biker";
						if(MapBuilder.IsTileAscending(CurrentTileType))
						{
							cyclistAnimation = "acceleration_biker_02";
						}
						break;
				}
			}

			// Restarting only on a change keeps a clip that is already running from jumping back
			// to its first frame on every new tile.
			if(!cyclistAnimation.Equals(CurrentAnimation))
			{
				CurrentAnimation = cyclistAnimation;
				PlayAnimation(CurrentAnimation);
			}

			// Frame rate scales with speed and fast-forward, and the int cast truncates: velocity
			// 50 at speed 1 gives 50 × 0.2 = 10 fps, while velocity 4 gives 0.8, which truncates
			// to 0 and freezes the clip. It is only recomputed on tile changes.
			AnimationFramerate = (int)(cyclist.ForwardVelocity * animationSpeedModifier * 0.2f * GameplayController.Instance.GetFastForwardingSpeed());
			AnimationMain.SetFrameRate(AnimationFramerate);
			AnimationJersey.SetFrameRate(AnimationFramerate);

			PreviousTileForAnimation = tile;
		}
	}

	/// <summary>
	/// Both layers get the same clip name, so main sprite and jersey overlay stay frame-aligned.
	/// </summary>
	public void PlayAnimation(string name)
	{
		AnimationMain.PlayCyclistAnimation(name);
		AnimationJersey.PlayCyclistAnimation(name);
	}

	/// <summary>
	/// Resuming restores the last frame rate UpdateAnimation computed, not the default.
	/// </summary>
	public void PauseAnimation(bool pause = true)
	{
		if(pause)
		{
			AnimationJersey.SetFrameRate(0);
			AnimationMain.SetFrameRate(0);
			SimplifiedCyclistAnimationComponent.Stop();
		}
		else
		{
			AnimationJersey.SetFrameRate(AnimationFramerate);
			AnimationMain.SetFrameRate(AnimationFramerate);
			SimplifiedCyclistAnimationComponent.Play("CyclistOutlineAnimation");
		}
	}

	/// <summary>
	/// Full animation and outline are mutually exclusive; the shadow follows the full animation.
	/// </summary>
	public void ShowAnimations(bool show)
	{
		AnimationJersey.gameObject.SetActive(show);
		AnimationMain.gameObject.SetActive(show);
		SimplifiedCyclistAnimationParent.SetActive(!show);
		Shadow.gameObject.SetActive(show);
	}

	public void SetIndicatorActive(bool active)
	{
		if(SelectionIndicator != null)
		{
			SelectionIndicator.gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Acts only while the full animation is shown, the trail exists and the race has started.
	/// Match-pace, slipstream, reach-front, train-creation and recover actions colour the trail
	/// only for the player's cyclists; the other listed actions colour it for everyone. The
	/// duration (3, 5 or 10) is counted down in UpdateTrail, scaled by fast-forward. Actions not
	/// listed leave colour and timer unchanged.
	/// </summary>
	public void ChangeTrailColor()
	{
		if(!SimplifiedCyclistAnimationParent.activeSelf && Trail != null && GameplayController.Instance.Started)
		{
			CyclistActionType action = cyclist.State.GetActionType();
			switch (action)
			{
				case CyclistActionType.GROUP_MATCH_PACE:
				case CyclistActionType.GROUP_SLIPSTREAM:
					if(cyclist.IsPlayerCyclist)
					{
						Trail.color = new Color(0f, 60f / 255f, 245f / 255f, TRAIL_ALPHA);
						TrailShowTimer = 3f;
						Trail.gameObject.SetActive(true);
					}
					break;

				case CyclistActionType.GROUP_REACH_FRONT:
				case CyclistActionType.SPRINTING_CREATE_TRAIN:
				case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
					if(cyclist.IsPlayerCyclist)
					{
						Trail.color = new Color(239f / 255f, 239f / 255f, 0f, TRAIL_ALPHA);
						TrailShowTimer = 5f;
						Trail.gameObject.SetActive(true);
					}
					break;

				case CyclistActionType.GROUP_SHARE_EFFORT:
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
						Trail.color = new Color(1f, 0.63f, 0f, TRAIL_ALPHA);
						TrailShowTimer = 5f;
						Trail.gameObject.SetActive(true);
					break;

				case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
				case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
						Trail.color = new Color(239f / 255f, 13f / 255f, 0f, TRAIL_ALPHA);
						TrailShowTimer = 10f;
						Trail.gameObject.SetActive(true);
					break;

				case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
				case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
				case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
						Trail.color = new Color(0.745f, 0.094f, 0.835f, TRAIL_ALPHA);
						TrailShowTimer = 10f;
						Trail.gameObject.SetActive(true);
					break;

				case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
				case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
					if(cyclist.IsPlayerCyclist)
					{
						Trail.color = new Color(0.106f, 180f / 255f, 51f / 255f, TRAIL_ALPHA);
						TrailShowTimer = 3f;
						Trail.gameObject.SetActive(true);
					}
					break;
			}

			// The two booster trails copy the main trail's colour and appear only while it is
			// active and a morale booster is in use.
			TrailForMoraleBooster1.color = Trail.color;
			TrailForMoraleBooster1.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
			TrailForMoraleBooster2.color = Trail.color;
			TrailForMoraleBooster2.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
		}
	}

	private void UpdateTrail()
	{
		bool usingMoraleBooster = cyclist.IsUsingMoraleBooster();
		bool optimizedPerformance = Controller.Instance.ShouldOptimizePerformance;

		if(Trail != null)
		{
			// Countdown runs in game time, so at double fast-forward a 10-unit trail lasts half as
			// long in real seconds.
			TrailShowTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

			// Once the timer drops to TRAIL_ALPHA, alpha equals the remaining time, so it fades
			// from 0.75 to 0 with no jump (timer 0.3 gives alpha 0.3). A booster holds the current
			// alpha.
			if(TrailShowTimer <= TRAIL_ALPHA && !usingMoraleBooster)
			{
				Trail.color = new Color(Trail.color.r, Trail.color.g, Trail.color.b, TrailShowTimer);
			}

			// Hides the trail when the timer has run out without a booster in performance mode, or
			// whenever a booster is used outside performance mode, where the HD morale particles
			// play instead.
			if((TrailShowTimer <= 0f && !usingMoraleBooster && optimizedPerformance) || (usingMoraleBooster && !optimizedPerformance))
			{
				Trail.gameObject.SetActive(false);
			}

			TrailForMoraleBooster1.color = Trail.color;
			TrailForMoraleBooster1.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
			TrailForMoraleBooster2.color = Trail.color;
			TrailForMoraleBooster2.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
		}

		if(cyclist.IsPlayerCyclist && !optimizedPerformance)
		{
			// Emission grows with energy spent: consumption of -0.5 gives 3 particles per second,
			// and any result of 1 or less gives 0.
			float emissionRate = -cyclist.ConsumedEnergyLastUpdate * 6f;
			EnergySpendingParticleAnimation.emissionRate = (emissionRate > 1f) ? emissionRate : 0f;

			if(!EnergySpendingParticleAnimation.isPlaying)
			{
				EnergySpendingParticleAnimation.Play();
			}
		}
		else if(EnergySpendingParticleAnimation.isPlaying)
		{
			EnergySpendingParticleAnimation.Stop();
		}

		// Performance mode uses the SD morale Animation and stops the HD particles; otherwise the
		// reverse. Either one plays only while a booster is in use.
		if(optimizedPerformance)
		{
			if(MoraleAnimationHD.isPlaying)
			{
				MoraleAnimationHD.Stop();
			}

			if(usingMoraleBooster)
			{
				if(!MoraleAnimationSD.isPlaying)
				{
					MoraleAnimationSD.Play();
				}
			}
			else if(MoraleAnimationSD.isPlaying)
			{
				MoraleAnimationSD.Stop();
			}
		}
		else
		{
			if(MoraleAnimationSD.isPlaying)
			{
				MoraleAnimationSD.Stop();
			}

			if(usingMoraleBooster)
			{
				if(!MoraleAnimationHD.isPlaying)
				{
					MoraleAnimationHD.Play();
				}

				// Particle start rotation is in radians, so the cyclist's z angle is negated and
				// converted; for example, 90 degrees gives -π/2.
				MoraleAnimationHD.startRotation = (-cyclist.transform.localEulerAngles.z) * Mathf.PI / 180f;
			}
			else if(MoraleAnimationHD.isPlaying)
			{
				MoraleAnimationHD.Stop();
			}
		}
	}

	public void ShowPointsAquiredAnimation(EtapeGateType type, int points)
	{
		this.CyclistPointsAquiredAnimation.Show(type, points);
	}

	/// <summary>
	/// Visibility is judged from the main sprite renderer alone.
	/// </summary>
	public bool IsVisible()
	{
		return AnimationMainRendererComponent.isVisible;
	}

	/// <summary>
	/// Effort is current force as a fraction of the maximum. Red doubles it and green stays 1 up to
	/// half effort, then falls as 1/effort - 1. Example: 0.25 gives (0.5, 1); 0.75 gives (1.5,
	/// 0.33); 1 gives (2, 0).
	/// </summary>
	private Color GetEffortColor()
	{
		float effort = cyclist.ForceCurrentlyBeingApplied / Globals.CYCLIST_MAX_FORCE;
		float r = effort * 2f;
		float g = (effort < 0.5f) ? 1f : 1f / effort - 1f;

		return new Color(r, g, 0);
	}
}
