/*
 * Gathers compile-time settings shared by the game: app identity and build numbers, ID strings for
 * achievements, leaderboards and events, and tiered achievement thresholds. It also holds social
 * and store links, notification intervals, car stat ceilings used by CarData's upgrade maths, and
 * server endpoints. Every member is const and therefore static, so code reads them through the
 * type name without needing a Constants component in any scene. None of them change at run time.
 */
using UnityEngine;

public class Constants : MonoBehaviour 
{
    // app name
    public const string appName = "Moto Racing: Multiplayer";

    // version
    public const int versionCode = 76;
    /// <summary>
    /// As consts, these values are copied into calling code at compile time, so a change takes
    /// effect only once that code is rebuilt.
    /// </summary>
    public const string versionName = "1.5.5";
    
    // row name
    public const bool isROW = false;
    
    // achievements
    
    // bronze
    public const string achievementNoBrakeBronze = "ACHIEVEMENT_ID_NO_BRAKE_BRONZE";
    /// <summary>
    /// Each achievement has separate bronze, silver and gold ID strings, named to pair with the
    /// threshold constant of the same achievement and tier below.
    /// </summary>
    public const string achievementAroundTheWorldBronze = "ACHIEVEMENT_ID_AROUND_THE_WORLD_BRONZE";
    public const string achievementTheChampionBronze = "ACHIEVEMENT_ID_THE_CHAMPION_BRONZE";
    public const string achievementOnFireBronze = "ACHIEVEMENT_ID_ON_FIRE_BRONZE";
    public const string achievementCoffeeBreakBronze = "ACHIEVEMENT_ID_COFFEE_BREAK_BRONZE";
    public const string achievementUndeathBronze = "ACHIEVEMENT_ID_UNDEATH_BRONZE";
    public const string achievementRichieRichBronze = "ACHIEVEMENT_ID_RICHIE_RICH_BRONZE";

    // silver
    public const string achievementNoBrakeSilver = "ACHIEVEMENT_ID_NO_BRAKE_SILVER";
    public const string achievementAroundTheWorldSilver = "ACHIEVEMENT_ID_AROUND_THE_WORLD_SILVER";
    public const string achievementTheChampionSilver = "ACHIEVEMENT_ID_THE_CHAMPION_SILVER";
    public const string achievementOnFireSilver = "ACHIEVEMENT_ID_ON_FIRE_SILVER";
    public const string achievementCoffeeBreakSilver = "ACHIEVEMENT_ID_COFFEE_BREAK_SILVER";
    public const string achievementUndeathSilver = "ACHIEVEMENT_ID_UNDEATH_SILVER";
    public const string achievementRichieRichSilver = "ACHIEVEMENT_ID_RICHIE_RICH_SILVER";

    // gold
    public const string achievementNoBrakeGold = "ACHIEVEMENT_ID_NO_BRAKE_GOLD";
    public const string achievementAroundTheWorldGold = "ACHIEVEMENT_ID_AROUND_THE_WORLD_GOLD";
    public const string achievementTheChampionGold = "ACHIEVEMENT_ID_THE_CHAMPION_GOLD";
    public const string achievementOnFireGold = "ACHIEVEMENT_ID_ON_FIRE_GOLD";
    public const string achievementCoffeeBreakGold = "ACHIEVEMENT_ID_COFFEE_BREAK_GOLD";
    public const string achievementUndeathGold = "ACHIEVEMENT_ID_UNDEATH_GOLD";
    public const string achievementRichieRichGold = "ACHIEVEMENT_ID_RICHIE_RICH_GOLD";

    // driver title
    public const string achievementRacerBronze = "ACHIEVEMENT_ID_RACER_BRONZE";
    public const string achievementRacerSilver = "ACHIEVEMENT_ID_RACER_SILVER";
    public const string achievementRacerGold = "ACHIEVEMENT_ID_RACER_GOLD";

    // leaderboards
    public const string leaderboardOneWay = "LEADERBOARD_ID_ONE_WAY";
    public const string leaderboardTwoWay = "LEADERBOARD_ID_TWO_WAY";
    public const string leaderboardTimeAttack = "LEADERBOARD_ID_TIME_ATTACK";
    public const string leaderboardMaxDistance = "LEADERBOARD_ID_MAX_DISTANCE";
    
    // events
    // count achievements
    public const string eventCoinsCollected = "EVENT_ID_COINS_COLLECTED";
    public const string eventMadeNearMisses = "EVENT_ID_MADE_NEAR_MISSES";
    public const string eventDrivedKilometers = "EVENT_ID_DRIVED_KILOMETERS";
    public const string eventDrivedHighSpeed = "EVENT_ID_DRIVED_HIGH_SPEED";

    // shopping achievements
    public const string eventPurchasedRim = "EVENT_ID_PURCHASED_RIM";
    public const string eventPurchasedCar = "EVENT_ID_PURCHASED_CAR";
    public const string eventPurchasedColor = "EVENT_ID_PURCHASED_COLOR";
    public const string eventPurchasedVinyl = "EVENT_ID_PURCHASED_VINYL";

    // winning
    public const string eventWonGame = "EVENT_ID_WON_GAME";

    // achievement params
    // bronze
    public const float achievementNoBrakeBronzeDuration = 20f;
    /// <summary>
    /// Thresholds rise from bronze to silver to gold for every achievement, for example
    /// AroundTheWorld 5000, 15000 and 20000 metres, or Racer 3, 10 and 30.
    /// </summary>
    public const int achievementAroundTheWorldBronzeMetres = 5000;
    public const int achievementTheChampionBronzeScore = 10000;
    public const int achievementOnFireBronzeCount = 10;
    public const float achievementCoffeeBreakBronzeDuration = 80f;
    public const int achievementUndeathBronzeCount = 30;
    public const int achievementRichieRichBronzeCount = 3;
    public const int achievementRacerBronzeCount = 3;

    // silver
    public const float achievementNoBrakeSilverDuration = 50f;
    public const int achievementAroundTheWorldSilverMetres = 15000;
    public const int achievementTheChampionSilverScore = 50000;
    public const int achievementOnFireSilverCount = 30;
    public const float achievementCoffeeBreakSilverDuration = 120f;
    public const int achievementUndeathSilverCount = 50;
    public const int achievementRichieRichSilverCount = 5;
    public const int achievementRacerSilverCount = 10;

    // gold
    public const float achievementNoBrakeGoldDuration = 90f;
    public const int achievementAroundTheWorldGoldMetres = 20000;
    public const int achievementTheChampionGoldScore = 100000;
    public const int achievementOnFireGoldCount = 50;
    public const float achievementCoffeeBreakGoldDuration = 150f;
    public const int achievementUndeathGoldCount = 80;
    public const int achievementRichieRichGoldCount = 8;
    public const int achievementRacerGoldCount = 30;

    // social profiles

    // facebook
    public const string facebookPage = "motoracingmultiplayer";
    public const string facebookPageID = "FACEBOOK_PAGE_ID";

    // twitter
    public const string twitterHandle = "examplestudio";

    
    // google plus url
    public const string googlePlusURL = "https://market.android.com/details?id=mobi.garnodor.motoracing";
    
    // google play publish target url
    
    public const string marketURL = "market://details?id=mobi.garnodor.motoracing";
    
    // default push messages IDs
    public const int pushIDInterval1 = 86400; 		// 1 day
    /// <summary>
    /// Intervals are in seconds: 86400 is 24 × 3600, 604800 is 7 × 86400, 2592000 is 30 × 86400 and
    /// 172800 is 2 × 86400.
    /// </summary>
    public const int pushIDInterval2 = 604800;        // 1 week
    public const int pushIDInterval3 = 2592000;        // 1 month
    public const int pushIDInterval5 = 172800;        // 2 days for mediation



    // car max params for calculating and drawing car charts
    public const float topMaxSpeed = 400f;
    /// <summary>
    /// These ceilings feed CarData's 3% upgrade step: 3 for acceleration, 7.5 for handling and
    /// braking, and 7.8 for max speed after its 140 offset.
    /// </summary>
    public const float topAcceleration = 100f;
    public const float topHandling = 250f;
    public const float topBraking = 250f;
    /// <summary>
    /// topNitro does not enter CarData's nitro upgrade, which adds a flat 1 per level.
    /// </summary>
    public const float topNitro = 8f;

    // number of car that are guaranteed to be created by pool from scratch at startup
    public const int guaranteedCar = 2;

    // List of a few constant that controll the diplau numsers of the app
    public const int ApplicationControllerDimensionControl = 1;
    public const int ApplicationControllerDimensionCamera = 2;

    // FACEBOOK URLS
    public const string facebookAppLinkURL = "https://fb.me/FACEBOOK_APP_LINK_ID";
    public const string urlLocalizationFacebookPreviewImage = "http://game-server.example/static/img/fbpreview.jpg";

    // URLS
    public const string urlLocalizationFile = "http://game-server.example/static/localization/{version}.csv";
    /// <summary>
    /// The {version} and {file} tokens are not string.Format indexes. Passing these templates to
    /// string.Format would throw FormatException, so they have to be filled by text replacement.
    /// </summary>
    public const string urlBundleSceneFile = "http://game-server.example/bundle/scene/{file}.unity3D";
    public const string urlMultiplayerSaveGame = "http://game-server.example/cmd/savegame2";
    public const string urlMultiplayerFindGame = "http://game-server.example/cmd/findgame2";
    public const string urlSync = "http://game-server.example/cmd/sync";
    public const string urlGetBatch = "http://game-server.example/cmd/getbatch";
    public const string urlCheckBatch = "http://game-server.example/cmd/checkbatch";
    public const string urlSyncContacts = "http://game-server.example/cmd/pb";
    public const string urlVerifyPurchase = "http://game-server.example/cmd/verifypurchase";
    public const string urlIntelligentRedirect = "http://redirect.example";
    public const string urlMediation = "http://game-server.example/cmd/mediation?row=1";
}
