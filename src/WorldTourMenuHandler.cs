/*
 * Adds World Tour commands to a script-driven menu system. MapCommandToAction turns a lowercase
 * script keyword into a numeric command code and parses that command's parameters into the script
 * call. ExecuteAction later switches on the stored code and mostly hands the call to
 * CGame.WorldTour, which reads its parameters and writes results back into them. The flag keywords
 * imageflag and drawlines set ScriptHost.ArtMode in TranslateFlagCommand, and DrawMenuArt reads
 * that mode to draw a country image or round labels. At each of these four stages a keyword or
 * mode this class does not handle goes to the Localizer base class, and the country image keeps
 * state between calls in previousLayoutBox and a static texture loader.
 */
using System;
using UnityEngine;

/// <summary>
/// Every override here follows one pattern: handle the World Tour keywords or codes, and otherwise
/// return whatever the base Localizer method returns for the same arguments.
/// </summary>
internal class WorldTourMenuHandler : Localizer {

#region Menu extensions

/// <summary>
/// Command codes start at 122 and rise by one in declaration order, so a member's position is its
/// value: StartNewWorldTour is 123, GetSkillName 158 and ReserveSlot 228. Inserting a member shifts
/// every later code. ExecuteAction also depends on TrainSkill through TrainBundle staying
/// consecutive, because it subtracts TrainSkill from them to get an ActionMode.
/// </summary>
enum WorldTourAction {
    UpdateCharSheet =  122,
    StartNewWorldTour,
    LoadPlayerEd,
    GetNbPlayerFromCountry,
    ExportWorldTour,
    ImportWorldTour,
    GetPlayerRankInfo,
    Get1stHumanRankPage,
    GetPlayerActivity,
    GetPlayerReview,
    PlayNextMatch,
    SlideRankedPlayer,
    GetNbTeamRacePage,
    GetNbTournament,
    GetDrawIndex,
    GetNbRetiredPlayer,
    GetDrawInfo,
    GetDrawSlotInfo,
    GetRallyForce,
    GetHeadToHead,
    SetDrawOfPlayer,
    SlideCountry,
    GetTournamentForWeek,
    GetWeekTournamentInfo,
    GetWeekTournamentInfoBySlot,
    GetDoublePartner,
    GetTourSavInfo,
    LoadTour,
    SaveTour,
    DeleteTour,
    TrainSkill,
    TrainBody,
    TrainMental,
    TrainPractice,
    TrainBundle,
    CanEnterSingle,
    GetSkillName,
    NoneAction,
    GetTrainPartner,
    GetPotential,
    TogglePlanning,
    GetSponsorInfo,
    SignSponsor,
    GetAccountingInfo,
    GetNbTrainer,
    GetTrainerInfo,
    HireFire,
    ToggleTeamWageTravel,
    GetTrainingBonus,
    GetVolleyStyleTrainingBonus,
    GetTeamCost,
    GetTacticMalus,
    GetEnergyMode,
    GetHumanTourNum,
    TrainerAvailable,
    GetCoachInfo,
    GetNbPlayerLookingForCoach,
    RecruitPlayer,
    ReleasePlayer,
    BuyEquipment,
    GetEndOfGameRankings,
    GetEndOfGameEntry,
    GetStreakStats,
    GetPlayerTalent,
    SetCoachQuality,
    SetDataForNewGame,
    SetPlayerTalent,
    SetPlayerStartAge,
    SetPlayerCountry,
    SetPlayerName,
    GetMaxDayInMonth,
    ExportRankToCsv,
    ExportCharSheetToCsv,
    ExportYearlyStatToCsv,
    GetWeeklyStat,
    GetPlayerYearStat,
    GetPalmares,
    ViewAllMatch,
    ViewNoMatch,
    ViewToggleMatch,
    ToggleViewMatch,
    EnterMatchScore,
    GetCacheHeadToHead,
    GetH2hDetail,
    GetH2hMatch,
    GetCareerYears,
    GetNbOverallContract,
    GetContractInfo,
    SwapPlayerOrder,
    GetOtherQualies,
    SelectTournament,
	GetNbPastChampions,
    SetActivePickPlayer,
    GetRankPerYear,
    GetSeasonEndInfo,
    Unlock,
    GetTour1stYear,
    GoPro,
    GetSortedCountry,
    GetNbFilteredPlayer,
    StartScheduleRecording,
    GetTrainingScheduleInfo,
    StopScheduleRecording,
    RenameScheduleRecording,
    TrainSchedule,
    GetEquipment3dObjectName,
    ReserveSlot,

    /// <summary>
    /// These values share the enum with the command codes but are stored in ScriptHost.ArtMode as
    /// screen modes, so they may overlap low numbers; DrawArtOne and DrawArtTwo restart at 1 and
    /// ProcessGameAction follows DrawArtSix as 7.
    /// </summary>
    DrawArtSix  = 0x06,
    ProcessGameAction,
    DrawArtOne  = 1,
    DrawArtTwo,
    NoAction  = int.MinValue,
}

/// <summary>
/// Code passed to ParseCallArgs for the two slide commands, which parse their parameters differently from
/// plain value commands.
/// </summary>
private const ScriptHost.CommandCode SlideCommand = (ScriptHost.CommandCode)29;
/// <summary>
/// SaveTourAndRestore reloads the current-tour save only when base.djp returns this value.
/// </summary>
private const Localizer.b RestoreResult = (Localizer.b)2;
/// <summary>
/// LoadPlayerEd uses this mode when its third parameter equals 4 and DefaultSaveMode for any other
/// value.
/// </summary>
private const CPlayerBnk.SaveMode AlternateSaveMode = (CPlayerBnk.SaveMode)3;
private const CPlayerBnk.SaveMode DefaultSaveMode = (CPlayerBnk.SaveMode)2;
/// <summary>
/// 106 lies below the 122 where the named commands start, so this value has its own case in
/// ExecuteAction, separate from the enum members.
/// </summary>
private const WorldTourAction ConditionAction = (WorldTourAction)106;

internal MenuArtSet artSet;
/// <summary>
/// The layout box that last drew the imageflag country picture. DrawMenuArt uses it to notice when
/// a different box starts drawing and to resize the old box before switching.
/// </summary>
internal LayoutBox previousLayoutBox;
/// <summary>
/// Shared by every instance because it is static. DrawMenuArt creates it on first use, and
/// ClearArtCache releases it with cxr and sets it back to null so the next draw builds a new one.
/// </summary>
private static TextureLoader textureLoader;

internal WorldTourMenuHandler() {
    artSet = null;
    previousLayoutBox = null;
}

/// <summary>
/// Clears the art cache before calling base.dla, so the static texture loader is released even if
/// only the base teardown was wanted.
/// </summary>
internal void ReleaseResources() {
    ClearArtCache();
    base.dla();
}

/// <summary>
/// Besides dropping the loader, this forgets artSet but leaves previousLayoutBox as it is. The next
/// image draw therefore still compares against the last box.
/// </summary>
internal void ClearArtCache() {
    artSet = null;
    if (textureLoader != null) {
        textureLoader.cxr();
        textureLoader = null;
    }
    base.dld();
}

// declaration
#region declaration

public override bool MapCommandToAction(ScriptHost a, ScriptHost.ScriptCall b, string c, string d, ref int e, CMenu f) {
    // i is how many parameters the shared loop below should parse, and fm is how many of the
    // trailing ones may be missing without a warning.
    int i = 0, fm = 0;
    // default = true, others exclusives ifs with false;
    bool fn = true;

    // The flag starts out true for every keyword. Parsing helpers can clear it, and the warning at
    // the end is printed only if it is still false.
    GameFlags.icz = true;

    if (c == "updatecharsheet") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.UpdateCharSheet;
        // ParseCallArgs parses this command's own parameters from d starting at position e and
        // returns the new position. Because i stays 0, the shared loop below is skipped for
        // commands mapped this way.
        e = a.ParseCallArgs(b, c, d, e, f, 0, 0, 0);
    } else if (c == "startnewworldtour") {
        // Keywords that neither set i nor call ParseCallArgs take no parameters at all.
        b.Command = (ScriptHost.CommandCode)WorldTourAction.StartNewWorldTour;
    } else if (c == "loadplayered") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.LoadPlayerEd;
        // Setting i only records a count here. The parameters are read after the if-chain, into a
        // new list created at that point.
        i = 3;
    } else if (c == "getnbplayerfromcountry") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbPlayerFromCountry;
        // This command builds its own list, parses a result target with ParseResult and then two
        // further values, so it doesn't use the i loop.
        b.hso = ScriptHost.dgy(0);
        e = a.ParseResult(b.hso, d, e, f);
        e = b.hso.ParseNext(d, e, a, f, -2, false);
        e = b.hso.ParseNext(d, e, a, f, -2, false);
    } else if (c == "exportworldtour" || c == "importworldtour") {
        if (c == "exportworldtour") {
            b.Command = (ScriptHost.CommandCode)WorldTourAction.ExportWorldTour;
        } else {
            b.Command = (ScriptHost.CommandCode)WorldTourAction.ImportWorldTour;
        }
    } else if (c == "getplayerrankinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPlayerRankInfo;
        i = 10;
        // Ten parameters with five optional: the call is accepted if at least the first five
        // parse.
        fm = 5;
    } else if (c == "get1sthumanrankpage") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.Get1stHumanRankPage;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 5, 0);
    } else if (c == "getplayeractivity") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPlayerActivity;
        i = 7;
    } else if (c == "getplayerreview") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPlayerReview;
        i = 6;
    } else if (c == "playnextmatch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.PlayNextMatch;
    } else if (c == "sliderankedplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SlideRankedPlayer;
        // Both slide commands pass SlideCommand to ParseCallArgs instead of 0, which selects the
        // slide way of parsing their parameters.
        e = a.ParseCallArgs(b, c, d, e, f, SlideCommand, 8, 1);
    } else if (c == "getnbteamracepage") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbTeamRacePage;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 3, 0);
    } else if (c == "getnbtournament") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbTournament;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 4, 0);
    } else if (c == "getdrawindex") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetDrawIndex;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 7, 0);
    } else if (c == "getnbretiredplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbRetiredPlayer;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 0, 0);
    } else if (c == "getdrawinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetDrawInfo;
        i = 11;
    } else if (c == "getdrawslotinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetDrawSlotInfo;
        i = 2;
    } else if (c == "getrallyforce") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetRallyForce;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 9, 0);
    } else if (c == "getheadtohead") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetHeadToHead;
        i = 6;
    } else if (c == "setdrawofplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetDrawOfPlayer;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 7, 0);
    } else if (c == "slidecountry") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SlideCountry;
        e = a.ParseCallArgs(b, c, d, e, f, SlideCommand, 0, 0);
    } else if (c == "gettournamentforweek") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTournamentForWeek;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 7, 3);
    } else if (c == "getweektournamentinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetWeekTournamentInfo;
        i = 3;
    } else if (c == "getweektournamentinfobyslot") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetWeekTournamentInfoBySlot;
        i = 8;
        fm = 2;
    } else if (c == "getdoublepartner") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetDoublePartner;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 4, 0);
    } else if (c == "canentersingle") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.CanEnterSingle;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 2, 0);
    } else if (c == "gettoursavinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTourSavInfo;
        i = 3;
    } else if (c == "loadtour") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.LoadTour;
        i = 1;
    } else if (c == "savetour") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SaveTour;
        i = 1;
    } else if (c == "deletetour") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.DeleteTour;
        i = 2;
    } else if (c == "getskillname") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetSkillName;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "getcoachingvaluename") {
        // This keyword shares NoneAction, so it parses one parameter, but ExecuteAction does
        // nothing for it and returns false.
        b.Command = (ScriptHost.CommandCode)WorldTourAction.NoneAction;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "trainskill") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainSkill;
        i = 3;
    } else if (c == "trainbody") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainBody;
        i = 3;
    } else if (c == "trainmental") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainMental;
        i = 3;
    } else if (c == "trainpractice") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainPractice;
        i = 3;
    } else if (c == "trainbundle") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainBundle;
        i = 3;
    } else if (c == "gettrainpartner") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTrainPartner;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 4, 0);
    } else if (c == "getpotential") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPotential;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 4, 0);
    } else if (c == "toggleplanning") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TogglePlanning;
        i = 8;
    } else if (c == "getsponsorinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetSponsorInfo;
        i = 2;
    } else if (c == "signsponsor") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SignSponsor;
        i = 1;
    } else if (c == "getaccountinginfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetAccountingInfo;
        i = 5;
    } else if (c == "gopro") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GoPro;
        i = 1;
    } else if (c == "getnbtrainer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbTrainer;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "gettrainerinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTrainerInfo;
        i = 4;
        fm = 1;
    } else if (c == "hirefire") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.HireFire;
        i = 2;
    } else if (c == "toogleteamwagetravel") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ToggleTeamWageTravel;
        i = 3;
    } else if (c == "gettrainingbonus") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTrainingBonus;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 2, 0);
    } else if (c == "getvolleystyletrainingbonus") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetVolleyStyleTrainingBonus;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "getteamcost") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTeamCost;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "gettacticmalus") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTacticMalus;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 2, 0);
    } else if (c == "getenergymode") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetEnergyMode;
        i = 3;
    } else if (c == "gethumantournum") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetHumanTourNum;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "traineravailable") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainerAvailable;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 3, 0);
    } else if (c == "getcoachinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetCoachInfo;
        i = 1;
    } else if (c == "getnbplayerlookingforcoach") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbPlayerLookingForCoach;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 2, 0);
    } else if (c == "recruitplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.RecruitPlayer;
        i = 2;
    } else if (c == "releaseplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ReleasePlayer;
        i = 2;
    } else if (c == "buyequipment") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.BuyEquipment;
        i = 2;
    } else if (c == "getendofgamerankings") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetEndOfGameRankings;
        i = 3;
    } else if (c == "getendofgameentry") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetEndOfGameEntry;
        i = 4;
    } else if (c == "getstreakstats") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetStreakStats;
        i = 5;
    } else if (c == "getplayertalent") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPlayerTalent;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 3, 0);
    } else if (c == "setcoachquality") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetCoachQuality;
        i = 2;
    } else if (c == "setdatafornewgame") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetDataForNewGame;
        // An explicit zero, the same as leaving i unset: no parameters are read.
        i = 0;
    } else if (c == "setplayertalent") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetPlayerTalent;
        i = 3;
    } else if (c == "setplayerstartage") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetPlayerStartAge;
        i = 4;
        fm = 2;
    } else if (c == "setplayercountry") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetPlayerCountry;
        i = 2;
    } else if (c == "setplayername") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetPlayerName;
        i = 2;
    } else if (c == "getmaxdayinmonth") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetMaxDayInMonth;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "exportranktocsv") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ExportRankToCsv;
        i = 5;
        fm = 1;
    } else if (c == "exportcharsheettocsv") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ExportCharSheetToCsv;
        i = 1;
    } else if (c == "exportyearlystattocsv") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ExportYearlyStatToCsv;
        i = 3;
    } else if (c == "getweeklystat") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetWeeklyStat;
        i = 5;
    } else if (c == "getplayeryearstat") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPlayerYearStat;
        i = 5;
    } else if (c == "getpalmares") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetPalmares;
        i = 3;
    } else if (c == "viewallmatch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ViewAllMatch;
    } else if (c == "viewnomatch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ViewNoMatch;
    } else if (c == "viewtogglematch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ViewToggleMatch;
    } else if (c == "toggleviewmatch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.ToggleViewMatch;
        i = 2;
    } else if (c == "entermatchscore") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.EnterMatchScore;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 0, 0);
    } else if (c == "getcacheheadtohead") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetCacheHeadToHead;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 3, 0);
    } else if (c == "getnbfilteredplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbFilteredPlayer;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 7, 0);
    } else if (c == "geth2hdetail") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetH2hDetail;
        i = 4;
    } else if (c == "geth2hmatch") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetH2hMatch;
        i = 3;
    } else if (c == "getcareeryears") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetCareerYears;
        i = 3;
    } else if (c == "getnboverallcontract") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbOverallContract;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 0, 0);
    } else if (c == "getcontractinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetContractInfo;
        i = 2;
    } else if (c == "swapplayerorder") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SwapPlayerOrder;
        i = 2;
    } else if (c == "getotherqualies") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetOtherQualies;
        i = 3;
    } else if (c == "selecttournament") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SelectTournament;
        i = 3;
    } else if (c == "getnbpastchampions") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetNbPastChampions;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 3, 0);
    } else if (c == "setactivepickplayer") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.SetActivePickPlayer;
        i = 1;
    } else if (c == "getrankperyear") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetRankPerYear;
        i = 7;
    } else if (c == "getseasonendinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetSeasonEndInfo;
        i = 4;
    } else if (c == "unlock") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.Unlock;
    } else if (c == "gettour1styear") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTour1stYear;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else if (c == "getsortedcountry") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetSortedCountry;
        i = 2;
    } else if (c == "startschedulerecording") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.StartScheduleRecording;
        // With i and fm both 1 the single parameter is optional, since j is never below 0.
        // ExecuteAction checks idd against 0 to tell whether it was given.
        i = fm = 1;
    } else if (c == "gettrainingscheduleinfo") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetTrainingScheduleInfo;
        i = 3;
    } else if (c == "stopschedulerecording") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.StopScheduleRecording;
        i = 2;
        // The name parameter may be missing. ExecuteAction then uses "---" as the title.
        fm = 1;
    } else if (c == "renameschedulerecording") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.RenameScheduleRecording;
        i = 2;
    } else if (c == "trainschedule") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.TrainSchedule;
        i = 3;
        // The third parameter is optional. ExecuteAction passes whether it was present (idd > 2)
        // as a flag to ProcessSchedule.
        fm = 1;
    } else if (c == "getequipment3dobjectname") {
        b.Command = (ScriptHost.CommandCode)WorldTourAction.GetEquipment3dObjectName;
        e = a.ParseCallArgs(b, c, d, e, f, 0, 1, 0);
    } else {
        // An unknown keyword leaves fn false, which is the only path that reaches the base mapping
        // on return.
        fn = false;
    }

    // Commands that set i read exactly i parameters into a fresh parameter list; commands that
    // called ParseCallArgs have already parsed their own and leave i at 0.
    if (i != 0) {
        // A fresh parameter list replaces whatever b held before, so stale parameters from an
        // earlier parse can't leak into this call.
        b.hso = ScriptHost.dgy(0);

        int j = 0;
        for (; j < i; ++j) {
            // Each ParseNext continues at position e, which it returns advanced past the value it
            // consumed.
            e = b.hso.ParseNext(d, e, a, f, -2, false);

            // When a parse fails, the loop stops and j stays at the index of the failing
            // parameter. That index is also how many parameters parsed successfully.
            if (!GameFlags.icz) {
                break;
            }
        }
        // The flag is restored if enough required parameters parsed. For example, gettrainerinfo
        // has i = 4 and fm = 1: a failure at j = 3 gives 3 >= 3, so no warning, while a failure at
        // j = 2 gives 2 < 3 and the warning stays.
        if (j >= (i - fm)) {
            GameFlags.icz = true;
        }
    }
    if (!GameFlags.icz) {
        // The item index is printed as ItemIndex + 1, so it counts from 1.
        Debug.LogWarningFormat("Warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", c, f.lu, f.ItemIndex + 1, a.htd.lu);
    }
    // Because of the short-circuit, base.MapCommandToAction runs only for keywords this method
    // didn't recognise.
    return fn || base.MapCommandToAction(a, b, c, d, ref e, f);
}

#endregion

// value parsing
#region values

public override bool TranslateFlagCommand(ScriptHost a, ref string b, string c, ref int d, CMenu e, ref int f, ref int g, ref bool h) {
    // i starts true and is cleared for imageflag and for unknown keywords, which are the two cases
    // passed on to the base method.
    bool i = true;

    if (b == "imageflag") {
        // imageflag only selects the art mode here and then renames the keyword to "image".
        // Because i is false, the base method still handles it as a plain image flag.
        a.ArtMode = (ScriptHost.ScreenMode)WorldTourAction.DrawArtOne;
        b = "image";
        i = false;
    } else if (b == "drawlines") {
        a.ArtMode = (ScriptHost.ScreenMode)WorldTourAction.ProcessGameAction;
        // drawlines needs three slots before its parameters are parsed into htf. After this it is
        // handled fully here and the base method is not called.
        a.htf.EnsureSlots(3);
        d = a.htf.ParseNext(c, d, a, e, 3, false);
    } else {
        i = false;
    }
    return i || base.TranslateFlagCommand(a, ref b, c, ref d, e, ref f, ref g, ref h);
}

#endregion

// draw
#region draw methods

public override bool DrawMenuArt(ScriptHost a, Vector2 b, ref LayoutBox.LayoutFlags c, bool d, CMenu e) {
    // ArtMode stores WorldTourAction values cast to ScreenMode, so the low values DrawArtOne (1)
    // and ProcessGameAction (7) are matched here. Any other mode is passed to the base method.
    switch ((WorldTourAction)a.ArtMode) {
        case WorldTourAction.DrawArtOne: {     // imageFlag
            // htf.TouchAll is called before the country is read from htf's gjz value.
            a.htf.TouchAll();

            // The value from elp is clamped to a valid country index, so out-of-range numbers show
            // the first or last country instead of failing.
            int _idx = Mathf.Clamp(a.htf.gjz.elp(false), 0, CGame.WorldTour.CountryCount2 - 1);
            TournamentScheduler.CountryInfo nationality;

            // An index of 0 can also mean the value was text, so the country is looked up by key.
            // The key "0" and a null key keep index 0, and an unmatched key gets the "unknown"
            // fallback from FindCountryIndex.
            if (_idx == 0) {
                var _key = a.htf.gjz.GetTextOrDefault("", false);
                if (_key != null && _key != "0") {
                    _idx = CGame.WorldTour.FindCountryIndex(_key, TournamentScheduler.CountryCode.Medium, "unknown");
                }
            }

            nationality = CGame.WorldTour.Countries[_idx];

            CGame.CountryEntry.cmj(nationality.Country2);

            if (a.htd.Art != null) {
                float _scale = 1.0f;
                MenuArtSet.ArtSlot imageLine = a.htd.Art.Slots[0];

                if (imageLine.Texture != null) {
                    // The cached texture is dropped when its name no longer ends with the
                    // country's FirstName (case-insensitive), or when a different layout box drew
                    // last. _scale then holds the old texture width, with a floor of 1E-3 so the
                    // divisions below never divide by zero.
                    if (!imageLine.Texture.name.EndsWith(nationality.FirstName, StringComparison.OrdinalIgnoreCase) || previousLayoutBox != null && previousLayoutBox != a.htd) {
                        _scale = Mathf.Max(imageLine.Texture.width, 1E-3f);
                        if (imageLine.Texture != null) {
                            imageLine.Texture = null;
                        }
                    }
                }

                // A box width of 0 means no size has been laid out yet. In that case no box
                // switching or rescaling happens.
                if (a.htd.gqw.width != 0.0f) {
                    if (previousLayoutBox != a.htd) {
                        if (previousLayoutBox != null) {
                            // The box that drew before gets its width divided by the old texture
                            // width, and its height is set to that same value. With a width of 128
                            // and a texture 64 wide, both become 2.
                            _scale = previousLayoutBox.gqw.width / _scale;

                            previousLayoutBox.gqw.width = _scale;
                            previousLayoutBox.gqw.height = _scale;
                        }

                        // After switching boxes the factor resets to 1 and the texture is cleared,
                        // so the new box always loads its own picture.
                        _scale = 1.0f;
                        if (imageLine.Texture != null) {
                            imageLine.Texture = null;
                        }
                    }

                    previousLayoutBox = a.htd;
                }

                if (imageLine.Texture == null) {
                    if (textureLoader == null) {
                        // The loader is created on the first draw that needs a texture and is then
                        // reused by all instances until ClearArtCache.
                        textureLoader = new TextureLoader(6);
                    }

                    // The path is "Menu/Art/" + the slot's TextureName + the country's FirstName.
                    // Texture2D.whiteTexture is used when loading returns null, so later size
                    // maths always has a texture.
                    imageLine.Texture = textureLoader.Load("Menu/Art/" + imageLine.TextureName + nationality.FirstName, true);
                    if (imageLine.Texture == null) {
                        imageLine.Texture = Texture2D.whiteTexture;
                    }
                    // If the box has no width yet, the image is loaded but the box isn't resized,
                    // and the method returns true.
                    if (a.htd.gqw.width == 0.0f) {
                        return true;
                    }

                    // The offset is folded into the position and cleared, and the stored position
                    // is subtracted from the size before the size is scaled.
                    a.htd.Position += a.htd.Offset;
                    a.htd.Offset = Vector2.zero;
                    a.htd.gqw.size -= a.htd.gqw.position;

                    // The new size is box width / _scale times the texture size, which keeps the
                    // same units per pixel. A box 128 wide whose old texture was 64 wide gives 2,
                    // so a new 32x16 texture makes the box 64x32.
                    _scale = a.htd.gqw.width / _scale;

                    a.htd.gqw.width = imageLine.Texture.width * _scale;
                    a.htd.gqw.height = imageLine.Texture.height * _scale;

                    // Sets bit 4 in the layout flags after a resize.
                    c = (LayoutBox.LayoutFlags)((int)c | 4);
                }
            }

            // For imageflag, true is returned only when the box still has no width. Otherwise
            // control reaches the return false after this block.
            if (a.htd.gqw.width == 0.0f) {
                return true;
            }
        }

        return false;
        case WorldTourAction.ProcessGameAction: {     // drawLines
            // drawlines hands all its drawing to DrawRoundLabels and always reports true.
            CGame.WorldTour.DrawRoundLabels(a, b, e);
        }

        return true;
    }

    return base.DrawMenuArt(a, b, ref c, d, e);
}

#endregion

// action
#region action methods

internal Localizer.b SaveTourAndRestore(bool a = false) {
    // With a = true the current tour isn't saved first, but the reload below can still happen.
    if (!a) {
        // Saving and reloading both run only when BuildInfo.IsLocked is set or
        // GameSettings.m_Trial is off, so in trial mode with IsLocked false neither happens.
        if (BuildInfo.IsLocked || !GameSettings.m_Trial) {
            CGame.WorldTour.SaveWorld("WT_Current.Sav", TournamentScheduler.SaveKind.Zero);
        }
    }

    // "WT_Current.Sav" acts as a snapshot around this base call: it is written before the call and
    // read back only if the call returns RestoreResult.
    var _returnVal = base.djp(false);

    if (_returnVal == RestoreResult) {
        if (BuildInfo.IsLocked || !GameSettings.m_Trial) {
            CGame.WorldTour.Load("WT_Current.Sav", false);
        }
    }

    // djp's result is returned unchanged, whether or not the reload ran.
    return _returnVal;
}

public override bool ExecuteAction(ScriptHost a, ref int b, int c, ref bool d, ref int e, ScriptHost f = null) {
    // b indexes the call list a.htm. b is passed by ref only to the two slide sorts, so within
    // this method only they can change it.
    switch ((WorldTourAction)a.htm[b].Command) {
        case WorldTourAction.StartNewWorldTour:
            CGame.WorldTour.SimulateTournamentToWorldTourGames(TournamentScheduler.Direction.Neutral);
            break;

        case WorldTourAction.LoadPlayerEd: {
            int _idx = a.htm[b].hso.dmp(0);
            CPlayerBnk _playerBank = CGame.WorldTour.GetPlayerBank(_idx);
            Competitor _playerProg = CGame.WorldTour.GetPlayer(_idx);

            string _pictureKey = a.htm[b].hso.dmw(1);
            int _secondGender = a.htm[b].hso.dmp(2);
            // A value of 4 in the third parameter selects AlternateSaveMode. Any other value,
            // including a missing one read as whatever dmp returns, selects DefaultSaveMode.
            var _mode = _secondGender == 4 ? AlternateSaveMode : DefaultSaveMode;

            // The key parameter is passed through Localizer.dlr before it names the config written
            // by WriteConfig and SaveOutfits.
            _pictureKey = Localizer.dlr(_pictureKey);

            // The "ViewDoublePlayer" setting from section "WT_Intern" (default false) is passed
            // into WriteConfig along with the key and mode.
            _playerBank.WriteConfig(_pictureKey, _mode, ConfigStore.Config.ena("WT_Intern", "ViewDoublePlayer", false));
            _playerBank.SaveOutfits(_pictureKey, true);

            // The player's Human flag is stored under the same key so it travels with the written
            // player data.
            ConfigStore.Config.eng(_pictureKey, "Human", _playerProg.Human);
        }

        break;

        case WorldTourAction.GetNbPlayerFromCountry: {
            // Parameter 0 is a country key, looked up with "unknown" as the fallback.
            int _idxCn = CGame.WorldTour.FindCountryIndex(a.htm[b].hso.dmw(0), TournamentScheduler.CountryCode.Medium, "unknown");
            int _nb = CGame.WorldTour.CountCountryPlayers(_idxCn, true, false);
            int _idx = a.htm[b].hso.dmp(1);

            // If the player in parameter 1 isn't from that country, the count goes up by one, as
            // if that player were part of it. Five players from the country plus one from
            // elsewhere gives 6.
            if (CGame.WorldTour.GetPlayerBank(_idx).Country != _idxCn) {
                ++_nb;
            }

            a.htm[b].hso.dmu(_nb, -1);
        }
        break;

        case WorldTourAction.ExportWorldTour:
            CGame.WorldTour.LoadWorldTour(false, "WorldTour");
            break;

        case WorldTourAction.ImportWorldTour:
            CGame.WorldTour.SaveWorldTour("WorldTour", true, -1);
            break;

        case WorldTourAction.GetPlayerRankInfo:
            CGame.WorldTour.ApplySparringPartner(a.htm[b]);
            break;

        case WorldTourAction.Get1stHumanRankPage:
            CGame.WorldTour.FixPartnerLimit(a.htm[b]);
            break;

        case WorldTourAction.GetPlayerActivity:
            CGame.WorldTour.WriteTournamentEntry(a.htm[b]);
            break;

        case WorldTourAction.GetPlayerReview:
            CGame.WorldTour.WriteTitleStats(a.htm[b]);
            break;

        case WorldTourAction.PlayNextMatch:
            CGame.IsInitialized = true;
            break;

        case WorldTourAction.SlideRankedPlayer:
            CGame.WorldTour.SortPlayerBatch(a, ref b, c, ref d, ref e);
            break;

        case WorldTourAction.GetNbTeamRacePage: {
            // Any nonzero parameter 1 turns the filter on. Parameter 2 is clamped to 0 or 1 and
            // picks the row of Pairings to count.
            bool _filterCountry = a.htm[b].hso.dmo(1) != 0.0;
            var _fetType = (TourLevel)(sbyte)Mathf.Clamp(a.htm[b].hso.dmp(2), 0, 1);
            int _nb = 0;

            for (int i = 0; i < CGame.WorldTour.Pairings[(int)_fetType].Length; ++i) {
                int _item = CGame.WorldTour.Pairings[(int)_fetType][i].FirstPlayer;

                // Entries whose FirstPlayer is -1 are empty and never counted. With the filter on,
                // only pairs whose first player's Compet[0].IsVeteran is set are counted.
                if (_item != -1) {
                    if (!_filterCountry || CGame.WorldTour.GetPlayer(_item).Compet[0].IsVeteran) {
                        ++_nb;
                    }
                }
            }

            a.htm[b].hso.dmu(_nb, -1);
        }
        break;

        case WorldTourAction.GetNbTournament:
            CGame.WorldTour.CountAvailableSlots(a.htm[b]);
            break;

        case WorldTourAction.GetDrawIndex:
            CGame.WorldTour.FindSlotPosition(a.htm[b]);
            break;

        case WorldTourAction.GetNbRetiredPlayer:
            a.htm[b].hso.dmu(CGame.WorldTour.CountRankedPlayers(), -1);
            break;

        case WorldTourAction.GetDrawInfo:
            CGame.WorldTour.BuildPageState(a.htm[b]);
            break;

        case WorldTourAction.GetDrawSlotInfo:
            CGame.WorldTour.WritePlayerInfo(a.htm[b]);
            break;

        case WorldTourAction.GetRallyForce:
            CGame.WorldTour.WriteRankColumns(a.htm[b]);
            break;

        case WorldTourAction.GetHeadToHead: {
            string _txt = a.htm[b].hso.dmw(0);
            int _player1 = a.htm[b].hso.dmp(1);
            int _player2 = a.htm[b].hso.dmp(2);
            // The value is clamped to -1..1 before it is cast to TourLevel, so other numbers can't
            // produce an undefined level.
            var _sex = (TourLevel)(sbyte)Mathf.Clamp(a.htm[b].hso.dmp(3), -1, 1);
            TournamentScheduler.AnnounceKind _kind = TournamentScheduler.AnnounceKind.Unseeded;

            // A second player of -2 is a marker: it switches the announcement to Seed2 and is
            // passed on as -1.
            if (_player2 == -2) {
                _kind = TournamentScheduler.AnnounceKind.Seed2;
                _player2 = -1;
            }

            CGame.WorldTour.SetH2hPlayers(_txt, _player1, _player2, _sex, _kind, a.htm[b]);
        }
        break;

        case WorldTourAction.SetDrawOfPlayer:
            CGame.WorldTour.FindNextMatch(a.htm[b]);
            break;

        case WorldTourAction.SlideCountry:
            CGame.WorldTour.SortNationsByName(a, ref b, c, ref d, ref e);
            break;

        case WorldTourAction.GetTournamentForWeek: {
            int _filter = a.htm[b].hso.dmp(0);
            bool _filter1 = a.htm[b].hso.dmr(1);
            // Parameter 2 is clamped between -1 and the last player index, so -1 survives as a
            // value of its own.
            int _iso = Mathf.Clamp(a.htm[b].hso.dmp(2), -1, CGame.WorldTour.PlayerCount2 - 1);

            int _filterA = a.htm[b].hso.dmp(4);
            // Parameter 5 is read only when idd is above 5, and -1 is used otherwise.
            int _filterB = a.htm[b].hso.idd > 5 ? a.htm[b].hso.dmp(5) : -1;
            int _filter2 = a.htm[b].hso.dmp(6);
            var _calendar = (TourLevel)(sbyte)Mathf.Clamp(a.htm[b].hso.dmp(3), -1, 1);

            int _nb = CGame.WorldTour.FillTournamentList(_filter, _filter1, _iso, _calendar, _filterA, _filterB, _filter2);

            a.htm[b].hso.dmu(_nb, -1);
            // Besides the count passed to dmu, parameter 0's slot gets the filter value back
            // through dml(0).dmi.
            a.htm[b].hso.dml(0).dmi(_filter);
        }
        break;

        case WorldTourAction.GetWeekTournamentInfo:
            CGame.WorldTour.ApplyTournamentBank(a.htm[b]);
            break;

        case WorldTourAction.GetWeekTournamentInfoBySlot: {
            int _try = a.htm[b].hso.dmp(0);
            int _slot = a.htm[b].hso.dmp(1);
            int _match = a.htm[b].hso.dmp(2);
            // Parameter 6 is read only when idd is above 6, and -1 is used otherwise.
            int _extraIdx = a.htm[b].hso.idd > 6 ? a.htm[b].hso.dmp(6) : -1;
            int _extra = a.htm[b].hso.dmp(7);
            string _key = a.htm[b].hso.dmw(3);
            bool _matchLen = a.htm[b].hso.dmo(4) != 0.0;
            var _calendarIdx = (TourLevel)(sbyte)Mathf.Clamp(a.htm[b].hso.dmp(5), -1, 1);

            // ResolveWeekRound may change _slot through its ref parameter. The adjusted slot, not
            // the one passed in, is what gets stored as CurrentWeek.
            int _calendarModel = CGame.WorldTour.ResolveWeekRound(_try, ref _slot, _match, true, _calendarIdx, _extraIdx, _extra);

            // Both values go into the config section named by parameter 3. FirstOfWeek is true
            // only when the resolved model is 0.
            ConfigStore.Config.eng(_key, "FirstOfWeek", _calendarModel == 0);
            ConfigStore.Config.eni(_key, "CurrentWeek", _slot);

            // The resolved model indexes RoundRanks, so it must be a valid index into that array.
            CGame.WorldTour.WriteEntryOptions(CGame.WorldTour.RoundRanks[_calendarModel], _try, _key, _matchLen);
        }
        break;

        case WorldTourAction.GetDoublePartner:
            CGame.WorldTour.FillDoublesPartners(a.htm[b], 0);
            break;

        case WorldTourAction.GetTrainPartner:
            CGame.WorldTour.FillPartnerCandidates(a.htm[b], false);
            break;

        case WorldTourAction.CanEnterSingle: {
            bool _fetIsValid;
            int _ref = a.htm[b].hso.dmp(1);

            // Entry is possible only when the tour is finished and the tournament in parameter 1
            // falls in the current calendar week. Otherwise IsDrawQualified isn't consulted.
            if (CGame.WorldTour.IsFinished && CGame.WorldTour.Tournaments[_ref].Week == CGame.WorldTour.Calendar.Week) {
                _fetIsValid = CGame.WorldTour.IsDrawQualified(_ref, CGame.WorldTour.FindTourNumber(a.htm[b].hso.dmp(0), -1), 0);
            } else {
                _fetIsValid = false;
            }

            // The result is inverted: true means the player cannot enter, false means the draw
            // check passed.
            a.htm[b].hso.SetBool(!_fetIsValid, -1);
        }
        break;

        case WorldTourAction.GetTourSavInfo:
            CGame.WorldTour.SaveGameSlots(a.htm[b]);
            break;

        case WorldTourAction.LoadTour:
        case WorldTourAction.SaveTour: {
            // -1 selects "WT_Current.Sav". Any other number becomes a two-digit file name, so 3
            // gives "Tour03.sav".
            string _var = a.htm[b].hso.dmp(0) == -1 ? "WT_Current.Sav" : "Tour" + a.htm[b].hso.dmp(0).ToString("D2") + ".sav";

            if ((WorldTourAction)a.htm[b].Command == WorldTourAction.LoadTour) {
                CGame.WorldTour.Load(_var, false);
            } else {
                CGame.WorldTour.SaveWorld(_var, TournamentScheduler.SaveKind.Zero);
            }
        }
        break;

        case WorldTourAction.DeleteTour: {  // deleteTour <num> <WTA 0/1>
            // The first name deleted uses ".match", for example "Tour03.match", or
            // "WT_Current.Sav" for -1. GameSettings.cnq receives "WTA" when parameter 1 is nonzero
            // and null otherwise.
            string _var = GameSettings.cnq(a.htm[b].hso.dmp(0) == -1 ? "WT_Current.Sav" : "Tour" + a.htm[b].hso.dmp(0).ToString("D2") + ".match", a.htm[b].hso.dmo(1) != 0.0 ? "WTA" : null);
            FileUtil.eim(_var);

            // Three files are removed in turn: the name above, the name eis derives from it with
            // ".sav", and the one derived from that with ".ini".
            string _base = FileUtil.eis(_var, ".sav");
            FileUtil.eim(_base);

            FileUtil.eim(FileUtil.eis(_base, ".ini"));
            // After deleting, "SavEnoughSpace" in "WT_Intern" is set to 1.
            ConfigStore.Config.eni("WT_Intern", "SavEnoughSpace", 1.0);
        }
        break;

        case WorldTourAction.GetSkillName: {
            // The index is clamped to 0..51 before indexing CPlayerBnk.dxm, so out-of-range values
            // show the first or last name.
            int _idx = Mathf.Clamp((int)a.htm[b].hso.dmo(0), 0, 51);

            // Which of the two outputs receives the name depends on whether gjz.bzr is null.
            if (a.htm[b].hso.gjz.bzr == null) {
                string _key = CPlayerBnk.dxm[_idx];

                a.htm[b].hso.gjz.elt(_key);
                Localizer.djb(a.htm[b].hso.gjz, a.htm[b].hso.gjz.ifm, 0.0f);
            } else {
                a.htm[b].hso.dmx(CPlayerBnk.dxm[_idx], -1, false);
            }
        }
        break;

        case WorldTourAction.TrainSkill:
        case WorldTourAction.TrainBody:
        case WorldTourAction.TrainMental:
        case WorldTourAction.TrainPractice:
        case WorldTourAction.TrainBundle: {
            int _idx = a.htm[b].hso.dmp(0);
            int _idxCompetition = a.htm[b].hso.dmp(1);
            int _option = a.htm[b].hso.dmp(2);
            var _action = (WorldTourAction)a.htm[b].Command;

            // The action is logged before it is applied, with the offset from TrainSkill as its
            // mode: TrainSkill gives 0 and TrainMental gives 2. Parameter 0 is cast to a different
            // type for each kind of training.
            CGame.WorldTour.LogAction((ActionMode)(byte)(_action - WorldTourAction.TrainSkill), _idx, _option);

            if (_action == WorldTourAction.TrainSkill) {
                CGame.WorldTour.ApplyTrainingEvent(_idxCompetition, (SkillKind)_idx, _option, 1f, TournamentScheduler.ChangeReason2.High);
            } else if (_action == WorldTourAction.TrainBody) {
                CGame.WorldTour.ApplyTrainingAction(_idxCompetition, (TournamentScheduler.CourtNumber)_idx, _option);
            } else if (_action == WorldTourAction.TrainMental) {
                CGame.WorldTour.ApplyEventCost(_idxCompetition, (SkillKind)_idx, _option);
            } else if (_action == WorldTourAction.TrainPractice) {
                CGame.WorldTour.SimulateMatch(_idxCompetition, _idx, _option);
            } else if (_action == WorldTourAction.TrainBundle) {
                CGame.WorldTour.ApplyTrainingSession(_idxCompetition, (TournamentScheduler.CourtNumber)_idx, _option);
            }
        }
        break;

        case WorldTourAction.GetPotential:
            CGame.WorldTour.WriteRecruitScores(a.htm[b]);
            break;

        case WorldTourAction.TogglePlanning:
            CGame.WorldTour.RefreshTournamentView(a.htm[b]);
            break;

        case WorldTourAction.GetSponsorInfo:
            CGame.WorldTour.WriteSponsorData(a.htm[b]);
            break;

        case WorldTourAction.SignSponsor:
            CGame.WorldTour.PrepareSponsorRenewal(CGame.WorldTour.FindTourNumber(a.htm[b].hso.dmp(0), -1));
            break;

        case WorldTourAction.GetAccountingInfo:
            CGame.WorldTour.WriteStatsByYear(a.htm[b]);
            break;

        case WorldTourAction.GoPro:
            CGame.WorldTour.ApplyYearEnd(a.htm[b]);
            break;

        case WorldTourAction.GetNbTrainer:
            CGame.WorldTour.CountAvailableTeams(a.htm[b]);
            break;

        case WorldTourAction.GetTrainerInfo:
            CGame.WorldTour.WriteHiringInfo(a.htm[b]);
            break;

        case WorldTourAction.HireFire:
            CGame.WorldTour.HireTeam(a.htm[b]);
            break;

        case WorldTourAction.ToggleTeamWageTravel:
            CGame.WorldTour.ToggleTravel(a.htm[b]);
            break;

        case WorldTourAction.GetTrainingBonus: {
            int _idx = a.htm[b].hso.dmp(0);
            CoachGrade _grade = (CoachGrade)a.htm[b].hso.dmp(1);
            CPlayerBnk _playerBank = CGame.WorldTour.GetBankAt(_idx, -1);
            // The bonus is formatted with "g", so whole values print without a decimal part.
            float _bonus = CGame.WorldTour.GetEquipmentBonus(_playerBank, _grade, TournamentScheduler.ArrayFactory.Closed);

            a.htm[b].hso.dmx(_bonus.ToString("g"), -1, false);

            // Two extra settings are written only for CoachGrade.exw. CounterAgingCoeff is rounded
            // Reach + 0.3 × Talent[13], so Reach 10 and talent 20 give 16. NbCounterAgingYear is
            // Weight formatted "0.#", so 2.5 prints "2.5" and 3.0 prints "3".
            if (_grade == CoachGrade.exw) {
                Competitor _player = CGame.WorldTour.GetPlayerAt(_idx, -1);
                CoachState.PlayerState _state = CGame.WorldTour.GetZoneCell(_player);

                ConfigStore.Config.eni("WT_Intern", "CounterAgingCoeff", Mathf.Round(_state.Reach + _playerBank.Talent[13] * 0.3f));
                ConfigStore.Config.enf("WT_Intern", "NbCounterAgingYear", _state.Weight.ToString("0.#"));
            }
        }
        break;

        case WorldTourAction.GetVolleyStyleTrainingBonus: {
            // The index is clamped to 0..9. A FatigueScale entry of 0.85 is returned as 85.
            int _idx = Mathf.Clamp(a.htm[b].hso.dmp(0), 0, 9);
            a.htm[b].hso.dmu(Mathf.Round(TournamentScheduler.FatigueScale[_idx] * 100f), -1);
        }
        break;

        case WorldTourAction.GetTeamCost:
            // This command always passes 0.0, whatever its parameter.
            a.htm[b].hso.dmu(0.0, -1);
            break;

        case WorldTourAction.GetTacticMalus: {
            int _mode = a.htm[b].hso.dmp(0);
            int _sex = a.htm[b].hso.dmp(1);

            CAssert.Check(false, "");
            // The malus is 100 minus the factor as a percent, so a factor of 0.9 gives 10. Neither
            // index is clamped, so both parameters must lie inside TacticFactors.
            a.htm[b].hso.dmu(100f - TournamentScheduler.TacticFactors[_mode, _sex] * 100f, -1);
        }
        break;

        case WorldTourAction.GetEnergyMode: {
            int _mode = a.htm[b].hso.dmp(0);
            NumericOutput _first = a.htm[b].hso.dml(1);
            NumericOutput _second = a.htm[b].hso.dml(2);
            // Each output is written only if its Link is a ValueReference.FilterSink. Other links
            // are left untouched.
            ValueReference.FilterSink _sink = _first.Link as ValueReference.FilterSink;

            if (_sink != null) {
                // Mode 0 means a weight of 1. Any other mode indexes column mode - 1, so mode 1
                // reads column 0.
                float _weight = _mode != 0 ? TournamentScheduler.MatchWeightTable[1, _mode - 1] : 1f;
                // Floor(x + 0.5) rounds halves up. A weight of 0.7 writes 70.
                _sink.ItemParams.dmu(Mathf.Floor(_weight * 100f + 0.5f), -1);
            }

            _sink = _second.Link as ValueReference.FilterSink;

            if (_sink != null) {
                float _weight = _mode != 0 ? TournamentScheduler.MatchWeightTable[0, _mode - 1] : 1f;
                // This second output takes the complement from row 0, so a weight of 0.7 there
                // writes 30, and mode 0 writes 0.
                _sink.ItemParams.dmu(Mathf.Floor((1f - _weight) * 100f + 0.5f), -1);
            }
        }
        break;

        case WorldTourAction.GetHumanTourNum:
            a.htm[b].hso.dmu(CGame.WorldTour.FindTourNumber(a.htm[b].hso.dmp(0), -1), -1);
            break;

        case WorldTourAction.TrainerAvailable: {
            int _weeks = a.htm[b].hso.dmp(0);
            int _sex = a.htm[b].hso.dmp(2);
            // The parameters are read out of order: parameter 1 is the mode and parameter 2 is the
            // sex.
            var _mode = (ActionMode)(byte)a.htm[b].hso.dmp(1);

            a.htm[b].hso.SetBool(CGame.WorldTour.CheckReputationFloor(_weeks, _mode, _sex), -1);
        }
        break;

        case WorldTourAction.GetCoachInfo:
            CGame.WorldTour.WriteCoachProfile(a.htm[b]);
            break;

        case WorldTourAction.GetNbPlayerLookingForCoach:
            CGame.WorldTour.AutoRecruit(a.htm[b]);
            break;

        case WorldTourAction.RecruitPlayer:
            CGame.WorldTour.RecruitCoach(a.htm[b]);
            break;

        case WorldTourAction.ReleasePlayer:
            CGame.WorldTour.RecruitPlayer(a.htm[b]);
            break;

        case WorldTourAction.BuyEquipment:
            CGame.WorldTour.GrantPlayerTalent(a.htm[b]);
            break;

        case WorldTourAction.GetEndOfGameRankings:
            CGame.WorldTour.ComputeHumanRank(a.htm[b]);
            break;

        case WorldTourAction.GetEndOfGameEntry:
            CGame.WorldTour.WriteRankEntry(a.htm[b]);
            break;

        case WorldTourAction.GetStreakStats:
            CGame.WorldTour.WriteStreaks(a.htm[b]);
            break;

        case WorldTourAction.GetPlayerTalent:
            CGame.WorldTour.WriteTalentInfo(a.htm[b]);
            break;

        case WorldTourAction.SetCoachQuality:
            CGame.WorldTour.SetCoachAttribute(a.htm[b]);
            break;

        case WorldTourAction.SetDataForNewGame:
            CGame.WorldTour.NewGame(TournamentScheduler.Direction.Neutral);
            break;

        case WorldTourAction.SetPlayerTalent:
            CGame.WorldTour.SetPlayerTalent(a.htm[b]);
            break;

        case WorldTourAction.SetPlayerStartAge:
            CGame.WorldTour.EnrollPlayer(a.htm[b]);
            break;

        case WorldTourAction.SetPlayerCountry:
            CGame.WorldTour.SetPlayerCountry(a.htm[b]);
            break;

        case WorldTourAction.SetPlayerName:
            CGame.WorldTour.SetPlayerName(a.htm[b]);
            break;

        case WorldTourAction.GetMaxDayInMonth:
            CGame.WorldTour.WritePlayerStat(a.htm[b]);
            break;

        case WorldTourAction.ExportRankToCsv:
            CGame.WorldTour.ExportRankingCsv(a.htm[b]);
            break;

        case WorldTourAction.ExportCharSheetToCsv:
            CGame.WorldTour.ExportPlayerCsv(a.htm[b]);
            break;

        case WorldTourAction.ExportYearlyStatToCsv:
            CGame.WorldTour.ExportYearlyStatsCsv(a.htm[b]);
            break;

        case WorldTourAction.GetWeeklyStat:
            CGame.WorldTour.WriteWeekResults(a.htm[b]);
            break;

        case WorldTourAction.GetPlayerYearStat:
            CGame.WorldTour.WriteCompetRank(a.htm[b]);
            break;

        case WorldTourAction.GetPalmares:
            CGame.WorldTour.WritePalmares(a.htm[b]);
            break;

        case WorldTourAction.ViewAllMatch:
            CGame.WorldTour.SetUnresolvedScores(TournamentScheduler.ListKind.Positive, null);
            break;

        case WorldTourAction.ViewNoMatch:
            CGame.WorldTour.SetUnresolvedScores(TournamentScheduler.ListKind.None, null);
            break;

        case WorldTourAction.ViewToggleMatch:
            CGame.WorldTour.SetUnresolvedScores(TournamentScheduler.ListKind.Negative, null);
            break;

        case WorldTourAction.ToggleViewMatch:
            CGame.WorldTour.ToggleMatchWinner(a.htm[b]);
            break;

        case WorldTourAction.EnterMatchScore:
            CGame.WorldTour.ApplyMatchScores(a.htm[b]);
            break;

        case WorldTourAction.GetCacheHeadToHead:
            CGame.WorldTour.GetTourPlayerName(a.htm[b]);
            break;

        case WorldTourAction.GetH2hDetail:
            CGame.WorldTour.ReadH2hDetail(a.htm[b]);
            break;

        case WorldTourAction.GetH2hMatch:
            CGame.WorldTour.WriteMatchDetail(a.htm[b]);
            break;

        case WorldTourAction.GetCareerYears:
            CGame.WorldTour.UpdateCareerSliders(a.htm[b]);
            break;

        case WorldTourAction.GetNbOverallContract:
            CGame.WorldTour.WriteNbPlayers(a.htm[b]);
            break;

        case WorldTourAction.GetContractInfo:
            CGame.WorldTour.WriteTourResult(a.htm[b]);
            break;

        case WorldTourAction.SwapPlayerOrder:
            CGame.WorldTour.SwapPlayerSlots(a.htm[b]);
            break;

        case WorldTourAction.GetOtherQualies:
            CGame.WorldTour.SavePlannedStatus(a.htm[b]);
            break;

        case WorldTourAction.SelectTournament:
            CGame.WorldTour.ScheduleRoundPlay(a.htm[b]);
            break;

        case WorldTourAction.SetActivePickPlayer: {
            int _weeks = a.htm[b].hso.dmp(0);

            // A week count of 0 is replaced by 60 before the season is advanced.
            if (_weeks == 0) {
                _weeks = 60;
            }

            CGame.WorldTour.AdvanceSeason(TournamentScheduler.MatchStage.Late, _weeks);
        }
        break;

        case WorldTourAction.GetRankPerYear:
            CGame.WorldTour.ApplyPlayerRanking(a.htm[b]);
            break;

        case WorldTourAction.GetSeasonEndInfo:
            CGame.WorldTour.ApplyRankDisplay(a.htm[b]);
            break;

        case WorldTourAction.GetNbPastChampions:
            CGame.WorldTour.ExportChampions(a.htm[b]);
            break;

        case WorldTourAction.Unlock:
            // Unlocking runs only when Localizer.hwv is set. Otherwise the command does nothing.
            if (Localizer.hwv) {
                CGame.WorldTour.FixLockedSaves(false);
            }

            break;

        case WorldTourAction.GetTour1stYear: {
            // Parameter 0 is clamped to 0 or 1, which indexes the two per-tour arrays.
            int _idx = Mathf.Clamp(a.htm[b].hso.dmp(0), 0, 1);
            TournamentScheduler tour = CGame.WorldTour;

            // Data is reloaded only when the format isn't 2 or no tournaments are loaded for this
            // tour. If the format is already 2 and tournaments exist, FirstYears is read as it is.
            if (tour.FormatByTour[_idx] != 2 || tour.TournamentsByTour[_idx] == null) {
                bool _flag = tour.TournamentsByTour[_idx] == null;

                if (_flag) {
                    // The bank state is saved before loading only when the tournaments were
                    // missing. The same condition also triggers LoadTournament afterwards.
                    tour.SaveBankState();
                }

                tour.LoadPlayersAndTours(ConfigStore.dzj(_idx), _flag, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini", 2, false);

                if (_flag) {
                    tour.LoadTournament(!ConfigStore.dzj(_idx), false, true, -1);
                }
            }

            a.htm[b].hso.dmu(tour.FirstYears[_idx], -1);
        }
        break;

        case WorldTourAction.GetSortedCountry:
            CGame.WorldTour.ExportCountryList(a.htm[b]);
            break;

        case WorldTourAction.GetNbFilteredPlayer:
            CGame.WorldTour.FilterPlayersByName(a.htm[b]);
            break;

        case WorldTourAction.StartScheduleRecording:
            // Recording switches the phase to Fast. StopScheduleRecording sets it back to
            // Standard.
            CGame.WorldTour.Phase = TournamentScheduler.PhaseKind.Fast;

            // With no parameter the action log is emptied, so recording starts fresh. With any
            // parameter the existing entries are kept.
            if (a.htm[b].hso.idd == 0) {
                CGame.WorldTour.ActionLog.EntryCount = 0;
            }

            break;

        case WorldTourAction.GetTrainingScheduleInfo: {
            IniFile.CSection _section = ConfigStore.Config.emr(a.htm[b].hso.dmw(0), true, true);
            // The index is capped at 19 but not raised, so any negative value picks the live
            // ActionLog instead of a stored schedule.
            int _schedule = Mathf.Min(19, a.htm[b].hso.dmp(1));
            int _step = a.htm[b].hso.dmp(2);
            int _totalHour, _totalXp;
            bool _firstStepIsTiring;
            TournamentScheduler tour = CGame.WorldTour;
            Schedule2 _entry = _schedule < 0 ? tour.ActionLog : tour.Teams[0].Staff[_schedule];

            // Every value is written into the config section named by parameter 0. emr is called
            // with true, true before that section is filled.
            _section.emg("Name", _entry.Title, ConfigStore.Config);
            _section.emh("NbStep", _entry.EntryCount, ConfigStore.Config);
            // BuildSummary both returns the help text and fills the three totals, so it must run
            // before TotalHour, TotalXP and FirstStepIsTiring are written.
            _section.emg("HelpText", _entry.BuildSummary(_step, out _totalHour, out _totalXp, out _firstStepIsTiring), ConfigStore.Config);
            _section.emh("TotalHour", _totalHour, ConfigStore.Config);
            _section.emh("TotalXP", _totalXp, ConfigStore.Config);
            _section.emi("FirstStepIsTiring", _firstStepIsTiring, ConfigStore.Config);
        }
        break;

        case WorldTourAction.StopScheduleRecording: {
            TournamentScheduler tour = CGame.WorldTour;
            int _schedule = Mathf.Min(19, a.htm[b].hso.dmp(0));
            // A missing name parameter gives "---".
            string _name = a.htm[b].hso.idd > 1 ? a.htm[b].hso.dmw(1) : "---";

            // A negative index stores nothing. The phase is still reset below, so the recording is
            // discarded.
            if (_schedule >= 0) {
                Schedule2 _entry = tour.Teams[0].Staff[_schedule];
                _entry.CopyFrom(tour.ActionLog);
                _entry.Title = _name;
            }

            CGame.WorldTour.Phase = TournamentScheduler.PhaseKind.Standard;
        }
        break;

        case WorldTourAction.RenameScheduleRecording: {
            TournamentScheduler tour = CGame.WorldTour;
            // A negative index renames the live ActionLog, and 0..19 renames a stored schedule.
            int _schedule = Mathf.Min(19, a.htm[b].hso.dmp(0));

            (_schedule < 0 ? tour.ActionLog : tour.Teams[0].Staff[_schedule]).Title = a.htm[b].hso.dmw(1);
        }
        break;

        case WorldTourAction.TrainSchedule: {
            int _schedule = Mathf.Min(19, a.htm[b].hso.dmp(0));
            int _player = a.htm[b].hso.dmp(1);

            // Whether a third parameter was given is passed through as a flag.
            CGame.WorldTour.ProcessSchedule(_player, _schedule, a.htm[b].hso.idd > 2);
        }
        break;

        case WorldTourAction.GetEquipment3dObjectName: {  // <Object Type -> Racket = 0, Shoe, Shirt, Hairband>
            // The type is clamped to 0..20 before indexing m_Equipment.
            int _equipmentRef = Mathf.Clamp(a.htm[b].hso.dmp(0), 0, 20);
            StadiumCourtSwitch _equipmentBank = CGame.GameOptions;
            // "<null>" is returned when GameOptions is null or the slot has no m_On object.
            a.htm[b].hso.dmx(_equipmentBank != null && _equipmentBank.m_Equipment[_equipmentRef].m_On != null ? _equipmentBank.m_Equipment[_equipmentRef].m_On.name : "<null>", -1, false);
        }
        break;

        case ConditionAction: {
            // Tournament prize details are cleared and the ini data reloaded only when parameter 0
            // differs from Localizer2.iet. In every case the base action then runs.
            if (a.htm[b].hso.dmw(0) != Localizer2.iet) {
                TournamentScheduler.TournamentInfo[] _team = CGame.WorldTour.Tournaments;

                if (_team != null) {
                    for (int j = 0; j < _team.Length; ++j) {
                        // PrizeDetail is cleared on every tournament before LoadIniData runs. A
                        // null tournament array skips this loop but not the reload.
                        _team[j].PrizeDetail = null;
                    }
                }

                CGame.WorldTour.LoadIniData();
            }

            // This is the one handled code whose result comes from the base method rather than the
            // false below.
            return base.ExecuteAction(a, ref b, c, ref d, ref e, f);
        }

        case WorldTourAction.NoneAction:
            // NoneAction does nothing and returns false, like every other handled command that
            // breaks.
            break;

        default:
            // Codes this class doesn't know, including other commands mapped by the base class, go
            // to the base ExecuteAction.
            return base.ExecuteAction(a, ref b, c, ref d, ref e, f);
    }

    // Every command that breaks out of the switch returns false here.
    return false;
}

#endregion

#endregion

}
