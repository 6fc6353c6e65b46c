public partial class EtapeStaticData
{
	#region Properties
	public int					CompetitionId;

	public long					EtapeId;
	
	public int					EtapeNumber;

	public string				NameLocalizationId;

	public string				NameLocalizationParam;

	public int					DayOfTheWeek;

	public int					DayOfTheMonth;

	public int					Month;

	public int					Year;

	public string				StartCity;

	public string				EndCity;

	public float				DistanceKM;

	public EtapeType			Type;

	public float				BestTimeTrialTime;

	public float				WorstTimeTrialTime;

	public string				MapFileName;

    /// <summary>
    /// The stored name, used only while it appears in the manager's list of available environments.
    /// </summary>
    private string              _environmentTypeName;

	public EtapeFinishType		FinishType;

	public float				TimeSpaceContinuumCurvatureParam;

	public float				TimeFakingMultiplicator;

	public EtapeTerrainType		TerrainType;

	public EtapeSubType			SubType;

	public bool					IsMythical;

    public string               Name { get; private set; }

	public string				Country;

	public EtapeGateStaticData[]	EtapeGatesStaticData;

	public EtapeGateStaticData		LastGateStaticData;

	public EtapeMessageStaticData[]	EtapeMessagesStaticData;

    public int[]                RawData;
	#endregion

    /// <summary>
    /// Falls back step by step. If the stored name is not available, the first available
    /// environment is used; if there is no manager or the list is empty, the fixed default is used.
    /// A stored "X" with available ["A", "B"] returns "A". The getter never changes the stored
    /// field.
    /// </summary>
    public string EnvironmentTypeName
    {
        get
        {
            if (GameDataManager.Instance != null && GameDataManager.Instance.AvailableEnvironments.Contains(_environmentTypeName))
            {
                return _environmentTypeName;
            }
            if (GameDataManager.Instance != null && GameDataManager.Instance.AvailableEnvironments.Count > 0)
            {
                return GameDataManager.Instance.AvailableEnvironments[0];
            }
            return "CountrysideFrance";     //Default
        }

        set
        {
            _environmentTypeName = value;
        }
    }

    /// <summary>
    /// The competition's Name must already be resolved, since it is inserted here.
    /// </summary>
    public void InitializeDependencies(CompetitionStaticData competition)
    {
		// The placeholders are replaced in order, {1}, then {2}, then {3}. A template "{2} {3} -
		// {1}" with competition "Tour", stage text "Stage" and EtapeNumber 4 gives "Stage 4 -
		// Tour". Any "{3}" brought in by the earlier inserts would also become the number.
		Name = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(NameLocalizationId)
            .Replace("{1}", competition.Name)                                                                       //Competition name inside, put it there
            .Replace("{2}", Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE"))              //Stage string
            .Replace("{3}",  EtapeNumber.ToString() );                                                  //Etape number
        ParentCompetitionReference = competition;
    }
}
