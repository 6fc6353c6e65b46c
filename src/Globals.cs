/*
 * Holds the game's shared configuration in one static class. Most members are compile-time
 * constants: scene and bundle names, store and service identifiers, rewards, physics and road
 * geometry, cyclist limits, AI timing, and profile or leaderboard keys. A few public static fields
 * are not constants; they act as process-wide state that any code can overwrite, so the values
 * read depend on what ran before. The only code that runs is two property getters and the static
 * field initializers. Constants are copied into callers at compile time, so after changing one,
 * callers in other assemblies must be rebuilt before they see the new value.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Globals 
{
    /// <summary>
    /// Plain static state that starts true, beside a string that starts null; both are read and set
    /// elsewhere, so what a reader sees depends on call order.
    /// </summary>
    public static bool NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
    public static string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE = null;

    /// <summary>
    /// Mutable flags that start false and stay false until some other code assigns them.
    /// </summary>
    public static bool DISPLAY_INTERSTICIAL_ADVERTISEMENT = false;

    public static bool FIRST_LOADING_DONE = false;

    public static string ANDROID_TRACKING_ID = "ANDROID_TRACKING_ID";
    public static string IOS_TRACKING_ID = "IOS_TRACKING_ID";

    public static string IOS_INSTALL_TRACKING_LABEL = "IOS_INSTALL_TRACKING_LABEL";
    public static string IOS_INSTALL_TRACKING_VALUE = "4.32";

    public const string SELROLOR_CONTACT_MAIL = "support@game.example";

    public const string GAME_VERSION = "1.9.5";
    public const int ASSET_VERSION = 200;

    /// <summary>
    /// Each key constant holds its own identifier as text, so renaming the identifier leaves the
    /// stored key string unchanged unless the text is edited too.
    /// </summary>
    public const string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY = "NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY";
    public const string NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY = "NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY";

    /// <summary>
    /// All three store ids hold the same text; only the iOS one is returned by
    /// BUNDLE_ID_OR_PACKAGE_NAME below.
    /// </summary>
    private const string IOS_APPLE_BUNDLE_ID = "fr.selrolor.fenvalin2016";
    private const string ANDROID_GOOGLE_PACKAGE_NAME = "fr.selrolor.fenvalin2016";
    private const string ANDROID_AMAZON_PACKAGE_NAME = "fr.selrolor.fenvalin2016";

    public static string BUNDLE_ID_OR_PACKAGE_NAME
    {
        // Returns the iOS bundle id on every platform, with no platform check, so the two Android
        // constants are not read through this property.
        get
        {
            return IOS_APPLE_BUNDLE_ID;
        }
    }

    public const string IOS_APPLE_APP_ID_AS_STRING = "APPLE_APP_ID";

    private const string IOS_APPLE_RATE_APP_LINK = "https://itunes.apple.com/us/app/tour-de-france-2016/idAPPLE_APP_ID";
    private const string ANDROID_GOOGLE_RATE_APP_LINK = "http://play.google.com/store/apps/details?id=fr.selrolor.fenvalin2016";
    private const string ANDROID_AMAZON_RATE_APP_LINK = "http://www.amazon.com/gp/mas/dl/android?p=fr.selrolor.fenvalin2016";

    public static string RATE_APP_LINK
    {
        // Returns the Google Play link on every platform; the iOS and Amazon links above are not
        // read by this getter.
        get
        {
            return ANDROID_GOOGLE_RATE_APP_LINK;
        }
    }

    /// <summary>
    /// The production, staging and debug ids hold the same value, and so do the three addresses
    /// below, so choosing among the variants changes nothing with these values.
    /// </summary>
    public const string BELVINIA_APP_ID_PRODUCTION = "BELVINIA_APP_ID";
    public const string BELVINIA_APP_ID_STAGING = "BELVINIA_APP_ID";
    public const string BELVINIA_APP_ID_DEBUG = "BELVINIA_APP_ID";

    public const string BELVINIA_ADDRESS_PRODUCTION = "https://api.game.example";
    public const string BELVINIA_ADDRESS_STAGING = "https://api.game.example";
    public const string BELVINIA_ADDRESS_DEBUG = "https://api.game.example";

    public const int MAX_ENTITIES_IN_ONE_REQUEST = 100;
    
    public const string MAINTENANCE_URL = "http://storage.game.example/maintenance";

    public const int FACEBOOK_LIKE_COINS_REWARD = 10000;
    public const int FACEBOOK_FIRST_LOGIN_REWARD = 10000;
    public const string FACEBOOK_LIKE_LINK = "https://www.facebook.com/FACEBOOK_PAGE_ID";

    public const string IAP_GOOGLE_PLAY_LICENSE_KEY = "GOOGLE_PLAY_LICENSE_KEY";

    public const int REWARD_PLAYED_GAME_FIRST_WEEK_SOFT_CURRENCY = 100000;
    public const int REWARD_PLAYED_GAME_FIRST_WEEK_HARD_CURRENCY = 1000;
    public const string REWARD_PLAYED_GAME_FIRST_WEEK_CLAIMED_PROPERTY_NAME = "ClaimedFirstWeekReward";
    public const int REWARD_PLAYED_GAME_FIRST_WEEK_DEFINITION_OF_DAY = 9;

    public const string START_SCENE_NAME = "StartScene";
    public const string LOADING_SCENE_NAME = "Load";
    public const string GAMEPLAY_SCENE_NAME = "Gameplay";
    public const string GAMEPLAY_SCENE_BUNDLE_NAME = "gameplay-scene";
    public const string OUTGAME_SCENE_NAME = "MainMenu";
    public const string OUTGAME_SCENE_BUNDLE_NAME = "menu-scene";
    public const string LOGIN_SCENE_NAME = "Login";
    public const string LOGIN_SCENE_BUNDLE_NAME = "login-scene";

    public const int MAP_GENERATION_SMOOTHING_FACTOR = 7;
    public const int MAP_GENERATION_TOOL_SMALL_SLOPE_DIFF = 1;
    public const int MAP_GENERATION_TOOL_BIG_SLOPE_DIFF = 2;

    public const int GAMEPLAY_SCALING = 2;
    public const int NUMBER_OF_CYCLISTS_IN_A_TEAM = 5;
    public const int NUMBER_OF_CYCLISTS_IN_A_TEAM_FOR_OPTIMIZED_PERFORMANCE = 3;
    public const int RANKING_FENVALIN_WHITE_JERSEY_MAX_AGE = 25;
    public const int OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM = 12;
    public const float RIDER_REAL_SPEED_AVERAGE = 30.0f;
    public const int PLAYER_TEAMS_SLOTS_MAX = 5;
    public const int MAX_CYCLISTS_TRAINING_SLOTS = 5;
    public const int NUMBER_OF_COMPETITION_OBJECTIVES_PERFORMANCE_LEVELS = 5;
    /// <summary>
    /// The array size comes from MAX_CYCLISTS_TRAINING_SLOTS, and C# requires the initializer to
    /// list exactly that many items, so changing the slot count without editing these five values
    /// stops compilation. The field and its elements stay writable at runtime.
    /// </summary>
    public static int[] MIN_XP_LEVEL_TO_UNLOCK_TRAINING_SLOTS = new int[MAX_CYCLISTS_TRAINING_SLOTS]{ 0, 1, 2 ,4 ,10};
    /// <summary>
    /// A writable static rather than a const, so the value 10 can be replaced at runtime and every
    /// reader sees the change.
    /// </summary>
    public static int COST_TO_INSTANT_UNLOCK_TRAINING_SLOTS = 10;
    public const float FADE_IN_OUT_GAMEPLAY_SECTIONS_TIME = 3.0f;
    public const int TILE_EDITOR_POSITION_DIVISOR = 32;
    public const int PLAYER_DEFAULT_JERSEY_ID = 23;
    public const int MAX_CYCLIST_TRAINING_LEVEL = 30;

    public const float GRAVITY = 9.81f;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_1 = 1;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_2 = 40;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_3 = 40;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_4 = 30;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_5 = 20;
    public const int AIR_RESISTANCE_SUBTRACT_DISTANCE_6 = 5;
    public const int ROAD_LANES_NUMBER = 9;
    public const float ROAD_BREADTH_IN_SCENE_VALUES = 2.3f;
    /// <summary>
    /// Evaluated at compile time as 9 / 2.3; the int lane count is converted to float, so the
    /// result is about 3.913 rather than an integer quotient.
    /// </summary>
    public const float SINGLE_ROAD_LANE_BREADTH_IN_SCENE_VALUES = ROAD_LANES_NUMBER / ROAD_BREADTH_IN_SCENE_VALUES;
    /// <summary>
    /// The inverse ratio, 2.3 / 9, which is about 0.256.
    /// </summary>
    public const float NUMBER_OF_LANES_PER_ONE_SCENE_VALUE_UNIT = ROAD_BREADTH_IN_SCENE_VALUES / ROAD_LANES_NUMBER; 
    public const float DEFAULT_VELOCITY = 60.0f;
    public const float MINIMUM_CYCLIST_VELOCITY = 24.0f;
    public const float ROAD_LANE_CHANGE_DEFAULT_ACCELERATION = 0.25f;
    /// <summary>
    /// A mutable field holding 7.68, the same number as SCENE_ORTHOGRAPHIC_SIZE; the two are
    /// separate, so writing this one leaves the constant as it was.
    /// </summary>
    public static float SCREEN_TOP_POS = 7.68f;

    public static float MAX_TOPOLOGY_HEIGHT = 300.0f;
    /// <summary>
    /// Copied from DEFAULT_VELOCITY (60) once during static initialization; later writes change
    /// only this field.
    /// </summary>
    public static float CAMERA_SPEED = DEFAULT_VELOCITY;
    public static float GROUPS_SPLITTING_GAP = 15.0f;
    public static float GROUPS_MERGING_GAP = 9.0f;

    public const int LOGICAL_TILES_TO_REAL_TILES_MULTIPLIER = 2;
    public const int INTERMEDIATE_TIMES_CHECK_FREQUENCY  = 5;

    public const float BRAKES_STRENGTH = 16.0f;
    public const float MIN_BIKE_WEIGHT = 6.75f;
    public const float MAX_BIKE_WEIGHT = 10.5f;
    /// <summary>
    /// These equal 0.6, 0.75 and 0.9 times MAX_BIKE_WEIGHT (10.5), so if the weight changes, these
    /// values have to be updated by hand to keep those ratios.
    /// </summary>
    public const float MAX_BIKE_FLAT_INFLUENCE = 6.3f;
    public const float MAX_BIKE_MOUNTAIN_INFLUENCE = 7.875f;
    public const float MAX_BIKE_FINISHING_INFLUENCE = 9.45f;
    public const int DEFAULT_BIKE_LEVEL = 5;

    public const float CYCLIST_HEARTBEAT_MIN = 60.0f;
    public const float CYCLIST_HEARTBEAT_MAX = 200.0f;
    /// <summary>
    /// At CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT of 1000, a full 10000 energy equals 10 energy points,
    /// and a 1500 gel refill equals 1.5 points.
    /// </summary>
    public const float CYCLIST_MAX_ENERGY = 10000.0f;
    public const float CYCLIST_MIN_ENERGY_TO_MAKE_ACTIONS_NORMALIZED = 0.01f;
    public const float CYCLIST_MAX_FORCE = 800.0f;
    public const float CYCLIST_EATING_GEL_ENERGY_REFILL = 1500.0f;
    public const float CYCLIST_DRINKING_WATER_HEARTBEAT_RECOVERY = 50.0f;
    public const float CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT = 1000.0f;

    public const float VIRTUAL_RANKING_UPDATE_TIME = 5.0f;

    public const string HARD_KEY = "C_HARD";
	public const string SOFT_KEY = "C_SOFT";
	public const string XP_KEY = "XP";

    public const float MAX_CYCLIST_SKILL_RATING = 100.0f;
    public const float CYCLIST_BIG_STAT_MAX_VALUE = 100.0f;

    // Multiplayer
    public const int MULTIPLAYER_WEEKLY_EVENT_OPPONENTS_COUNT = 20;
    public const int MULTIPLAYER_WEEKLY_EVENT_MATCHMAKING_TEAM_DIFF = 15;
    public const int MULTIPLAYER_WEEKLY_EVENT_MATCHMAKING_BIKE_DIFF = 10;
    public const int TIME_INTERVAL_BETWEEN_PLAYPASS = 3;
    public const int MAX_PLAYPASS = 3;
    public const int DAYS_UNTIL_TOURNAMENT_EXPIRED = 7;
    public const int END_OF_TOURNAMENT_DELAY = 30;

    // AI
    public const float AI_MIN_GAP_TO_MAIN_TIME_RANKING_JERSEY_OWNER = 60.0f;
    public const float AI_MIN_GAP_TO_ADDITIONAL_RANKING_JERSEY_OWNER = 60.0f;
    public const float AI_MIN_CYCLIST_REACTIVENESS_TIME = 8.0f;
    public const float AI_MAX_CYCLIST_REACTIVENESS_TIME = 12.0f;
    public const float AI_MIN_TEAM_REACTIVENESS_TIME = 30.0f;
    public const float AI_MAX_TEAM_REACTIVENESS_TIME = 90.0f;
    public const int AI_NN_OUTPUT_COUNT = 12;
    public const float AI_GAP_TO_FIRST = 60.0f;

    public const string CHANCE_LA_VUELTA_TIME_RANKING = "CHANCE_LV_T";
    public const string CHANCE_LA_VUELTA_SPRINT_RANKING = "CHANCE_LV_S";
    public const string CHANCE_LA_VUELTA_MOUNTAIN_RANKING = "CHANCE_LV_M";

    // GAMEPLAY
    public const float PLAYER_NOT_ASKED_ABOUT_CYCLIST_ACTIONS_MIN_TIME = 1.0f;
    public const float PLAYER_ACTION_SELECTION_MAX_TIME = 8.0f;
    public const float RIVAL_OFFENSIVE_TRIGGER_MIN_TIME = 20.0f;
    public const float GATE_BEING_CLOSE_TRIGGER_MIN_TIME = 12.0f;
    public const float GATE_BEING_VERY_CLOSE_TRIGGER_MIN_TIME = 12.0f;
    public const int MAX_POSSIBLE_ACTIONS_FOR_PLAYER = 7;

    public const float INGAME_NOTIFICATION_BUBBLE_AUTO_HIDE_TIME = 4.0f;
    public const float INGAME_NOTIFICATION_BUBBLE_UPCOMING_GATE_MAX_DISTANCE_IN_KM = 0.5f;
    public const float INGAME_INFO_BOX_AUTO_OPEN_TIME = 5.0f;
    public const float INGAME_INFO_BOX_OPENING_ANIM_TIME = 0.4f;
    public const float TUTORIAL_FADE_OUT_TIME = 3.0f;
    public const int MAXIMUM_INGAME_CYCLIST_NAMES_ON_SCREEN = 10;
    /// <summary>
    /// A shared mutable list that starts with the single value -1; additions or removals are seen
    /// by every reader.
    /// </summary>
    public static List<int> IGNORED_INPUTS_TO_CHECK_POSSIBLE_ACTIONS_FOR_PLAYER = new List<int> { -1 };

    public const int MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES = 200;

    public const float VIRTUAL_HEIGHT = 1536.0f;
    public const float SCENE_ORTHOGRAPHIC_SIZE = 7.68f;
    /// <summary>
    /// Unity's orthographic size is half the vertical view, so doubling 7.68 gives 15.36 scene
    /// units for the full screen height; VIRTUAL_HEIGHT of 1536 is exactly 100 times that.
    /// </summary>
    public const float SCREEN_HEIGHT = SCENE_ORTHOGRAPHIC_SIZE * 2.0f;

    // Belvinia
    public const string TEAM_NAME_PROFILE_PROPERTY_NAME = "UniqueTeamName";
    public const string BIKE_LEVEL_PROFILE_PROPERTY_NAME = "BikeLevel";
    public const string TEAM_RATING_PROFILE_PROPERTY_NAME = "TeamRating";
    public const string NATIONALITY_PROFILE_PROPERTY_NAME = "Nationality";
    public const string JERSEY_PROFILE_PROPERTY_NAME = "Jersey";
    
    public const string TOURNAMENTS_TEAM_PROFILE_PROPERTY_NAME = "TeamForTournaments";

    public const string CHANCES_LA_VUELTA_TIME_RANKING_LEADERBOARD_NAME = "ChancesToWinCyclist_TimeRanking";
    public const string CHANCES_LA_VUELTA_SPRINT_RANKING_LEADERBOARD_NAME = "ChancesToWinCyclist_SprintRanking";
    public const string CHANCES_LA_VUELTA_MOUNTAIN_RANKING_LEADERBOARD_NAME = "ChancesToWinCyclist_MountainRanking";

    public const string LEAGUES_MAIN_SCHEDULED_LEADERBOARD_NAME = "LEAGUES";
    public const string LEAGUES_BEST_PLAYERS_GLOBAL_LEADERBOARD_NAME = "BestPlayersLeagues";

    public const string CYCLIST_STATISTICS_BELVINIA_RELATION_TYPE_NAME = "CyclistsStatistics";

    public const string CYCLIST_MORALE_BELVINIA_RELATION_TYPE_NAME = "CyclistsMorale";
    public const string MORALE_ITEM_BELVINIA_RESOURCE_DIRECTOR_ATTENTION = "Morale_DirectorAttention";
    public const string MORALE_ITEM_BELVINIA_RESOURCE_SPA = "Morale_Spa";
    public const string MORALE_ITEM_BELVINIA_RESOURCE_SPONSOR = "Morale_Sponsor";
    public const string MORALE_ITEM_BELVINIA_RESOURCE_PRESS_CONFERENCE = "Morale_PressConference";

    /// <summary>
    /// Parses the hex text A0 to byte 160 and converts it to char U+00A0, the no-break space, once
    /// during static initialization.
    /// </summary>
    public static char GENERIC_TEXT_HARD_SPACE = System.Convert.ToChar(System.Byte.Parse("A0", System.Globalization.NumberStyles.HexNumber));
}
