/*
 * Extends the WorldTourMenuHandler script layer with menu commands for player sheets, outfits,
 * coaching strategies, replays, .dmo demo files, crash reports and camera or court display
 * options, plus a 3D character-sheet preview and generated selection lists. MapCommandToAction
 * turns a command word into a command code and parses its parameters into call.hso. ExecuteAction
 * later reads that call back from host.htm and runs it, so the parameter counts chosen at parse
 * time decide which argument indices are filled there. TranslateFlagCommand sets up the
 * imagecharsheet art mode that DrawMenuArt renders. Static SelectedSlot, the Last* snapshot fields
 * and DemoNameCache are shared across calls, and anything not recognized falls through to the base
 * handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ItemCommandHandler : WorldTourMenuHandler
{
    /// <summary>
    /// Demo names are stored in DemoBlockCount blocks of DemoBlockSize entries each, giving room
    /// for 1000 × 100 = 100,000 names; block i holds names numbered i*1000 to i*1000+999.
    /// </summary>
    private const int DemoBlockSize = 1000;
    private const int DemoBlockCount = 100;

    /// <summary>
    /// Player slot picked by code 122, where it is always reduced modulo 4; DrawMenuArt shows this
    /// player and PlayAnim animates it.
    /// </summary>
    internal static int SelectedSlot;
    /// <summary>
    /// Snapshot of player.LastImpact from the last time DrawMenuArt re-placed the preview camera,
    /// compared on each draw to decide whether to place it again.
    /// </summary>
    internal static Fixed LastCharSheetStats;
    /// <summary>
    /// Model-mode flag used for that same placement, so toggling the flag forces a new placement.
    /// </summary>
    internal static bool LastCamera3DFlag;

    /// <summary>
    /// Maps a script command word to a command code. Some commands hand the rest of the line to
    /// host.ParseCallArgs; others only set paramCount and optionalCount so the shared loop below
    /// parses them one by one; commands with neither take no parameters. Returns true when this
    /// class recognized the word, otherwise the base handler decides.
    /// </summary>
    public override bool MapCommandToAction(ScriptHost host, ScriptHost.ScriptCall call, string command, string line, ref int pos, CMenu menu)
    {
        // Number of parameters for the shared loop; the last optionalCount of them may be omitted.
        int paramCount = 0;
        int optionalCount = 0;
        bool handled = true;
        // Resets the parse-success flag before any parsing, so a failure left from an earlier
        // command cannot trigger the warning below.
        GameFlags.icz = true;
        if (command == "updatestats")
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateStats;
        else if (command == "replay" || command == "startreplay")
            call.Command = (ScriptHost.CommandCode)CommandId.Replay;
        else if (command == "stopreplay")
            call.Command = (ScriptHost.CommandCode)CommandId.StopReplay;
        else if (command == "updatecharsheet")
        {
            // Numbered code without a CommandId name; ExecuteAction handles it under case 122.
            call.Command = (ScriptHost.CommandCode)122;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 1, 0);
        }
        else if (command == "traincfg")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.TrainConfig;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)29, 2, 1);
        }
        else if (command == "autoretrain")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.AutoRetrain;
            paramCount = 2;
        }
        else if (command == "resetstat")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.ResetStat;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 0, 0);
        }
        else if (command == "deleteplayer")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.DeletePlayer;
            paramCount = 1;
        }
        else if (command == "rejectclient")
            call.Command = (ScriptHost.CommandCode)CommandId.RejectClient;
        else if (command == "rematch")
            call.Command = (ScriptHost.CommandCode)CommandId.Rematch;
        else if (command == "getnbgameelo")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.GetNbGameElo;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 0, 0);
        }
        else if (command == "updatehelper")
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateHelper;
        else if (command == "updatesimpleskill")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateSimpleSkill;
            paramCount = 2;
        }
        else if (command == "setoutfitcfg")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.SetOutfitCfg;
            paramCount = 2;
        }
        else if (command == "getoutfitcfg")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.GetOutfitCfg;
            paramCount = 1;
        }
        else if (command == "copycoachstrategytoclipboard")
        {
            // The second parameter is optional: ExecuteAction passes a strategy name only when
            // more than one parameter was parsed.
            call.Command = (ScriptHost.CommandCode)CommandId.CopyCoachStrategyToClipboard;
            paramCount = 2;
            optionalCount = 1;
        }
        else if (command == "setcoachstrategy")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.SetCoachStrategy;
            paramCount = 2;
        }
        else if (command == "cancelelopenalty")
            call.Command = (ScriptHost.CommandCode)CommandId.CancelEloPenalty;
        else if (command == "playanim")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.PlayAnim;
            paramCount = 1;
        }
        else if (command == "updatecamera3d")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateCamera3D;
            paramCount = 2;
        }
        else if (command == "updatecrowddensity")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateCrowdDensity;
            paramCount = 0;
        }
        else if (command == "getmatchlogname")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.GetMatchLogName;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 1, 0);
        }
        else if (command == "formatteamname")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.FormatTeamName;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 2, 0);
        }
        else if (command == "setintcmatch")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.SetIntcMatch;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 0, 0);
        }
        else if (command == "deletetcmatch")
            call.Command = (ScriptHost.CommandCode)CommandId.DeleteTcMatch;
        else if (command == "loaddmoinfo")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.LoadDmoInfo;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 2, 0);
        }
        else if (command == "getdmoname")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.GetDmoName;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 1, 0);
        }
        else if (command == "demoskip")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.DemoSkip;
            // Eleven parameters of which ten are optional: only the first is required, and
            // ExecuteAction reads indices 0–3 as replay arguments and 4–10 as filter bits.
            paramCount = 11;
            optionalCount = 10;
        }
        else if (command == "getcrashloguploadprogress")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.GetCrashLogUploadProgress;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 0, 0);
        }
        else if (command == "sendcrashreport")
        {
            // With the second parameter optional, ExecuteAction starts an upload only when both
            // were given and otherwise just clears CGameTe.IsClosing.
            call.Command = (ScriptHost.CommandCode)CommandId.SendCrashReport;
            paramCount = 2;
            optionalCount = 1;
        }
        else if (command == "updatecourtlod")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateCourtLod;
            paramCount = 1;
        }
        else if (command == "updateshadowcasting")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateShadowCasting;
            paramCount = 1;
        }
        else if (command == "updatecomments")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateComments;
        }
        else if (command == "benchmarkgpu")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.BenchmarkGpu;
            pos = host.ParseCallArgs(call, command, line, pos, menu, (ScriptHost.CommandCode)0, 1, 1);
        }
        else if (command == "updateumpire")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateUmpire;
        }
        else if (command == "updatedangerzone")
        {
            call.Command = (ScriptHost.CommandCode)CommandId.UpdateDangerZone;
        }
        else
            handled = false;

        // Commands that set paramCount parse their parameters here. Commands that used host.ParseCallArgs
        // have already parsed theirs.
        if (paramCount != 0)
        {
            // Parameters are collected into a fresh call.hso obtained from ScriptHost.dgy(0), then
            // filled in order.
            call.hso = ScriptHost.dgy(0);
            int i;
            for (i = 0; i < paramCount; ++i)
            {
                // ParseNext advances pos past one parameter; the loop stops at the first one that
                // leaves GameFlags.icz false.
                pos = call.hso.ParseNext(line, pos, host, menu, -2, false);
                if (!GameFlags.icz)
                    break;
            }
            // When the loop stops, i equals the number of parameters parsed before the failure, or
            // paramCount if none failed; reaching the required count restores the flag. For
            // demoskip (11, 10 optional): failure at i = 1 gives 1 >= 1 and is accepted, failure
            // at i = 0 gives 0 >= 1 and the warning below is logged.
            if (i >= paramCount - optionalCount)
                GameFlags.icz = true;
        }

        // The warning only reports; the command keeps its code and the return value still depends
        // on handled.
        if (!GameFlags.icz)
            Debug.LogWarningFormat("Warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", command, menu.lu, menu.ItemIndex + 1, host.htd.lu);

        // The base handler is consulted only for words this override did not recognize.
        return handled || base.MapCommandToAction(host, call, command, line, ref pos, menu);
    }

    /// <summary>
    /// Handles the imagecharsheet flag: it switches the host into art mode 2, then reads a width, a
    /// height and an optional third token, each only if the one before was present. A missing width
    /// or height is logged, but the mode switch and slot setup stay in place. Other flags go to the
    /// base handler.
    /// </summary>
    public override bool TranslateFlagCommand(ScriptHost host, ref string command, string line, ref int pos, CMenu menu, ref int x, ref int y, ref bool cond)
    {
        bool handled = true;
        if (command.Equals("imagecharsheet"))
        {
            host.ArtMode = (ScriptHost.ScreenMode)2;
            // Makes room for the token slots before one is written at index 0 below.
            host.htf.EnsureSlots(3);
            string token = ConfigStore.ebd(line, ref pos, true, false);
            if (token.Length > 0)
            {
                // Tokens become numbers through Localizer.hyi.dfy and set the size of
                // host.htd.gqw, the rectangle DrawMenuArt later places on screen.
                host.htd.gqw.width = Localizer.hyi.dfy(token);
                token = ConfigStore.ebd(line, ref pos, true, false);
                if (token.Length > 0)
                {
                    host.htd.gqw.height = Localizer.hyi.dfy(token);
                    // The third token goes into slot 0, which DrawMenuArt reads with
                    // host.htf.dmr(0) as its model-mode flag.
                    token = ConfigStore.ebd(line, ref pos, true, false);
                    if (token.Length > 0)
                        host.htf.PutToken(token, host, menu, 0);
                }
                else
                    Debug.LogWarningFormat("Warning: not Height specified after '{0}' in Item '{1}/{2:D}/{3}'\n", command, menu.lu, menu.ItemIndex + 1, host.htd.lu);
            }
            else
                Debug.LogWarningFormat("Warning: not Width specified after '{0}' in Item '{1}/{2:D}/{3}'\n", command, menu.lu, menu.ItemIndex + 1, host.htd.lu);

            handled = true;
        }
        else
            handled = false;

        return handled || base.TranslateFlagCommand(host, ref command, line, ref pos, menu, ref x, ref y, ref cond);
    }

    /// <summary>
    /// In art mode 2 it renders the selected player into the item's rectangle through the 3D menu
    /// camera instead of drawing art; other modes use the base drawing. Camera and player placement
    /// are recomputed only when something they depend on changed, while rotation and visibility are
    /// applied on every call. Returns false after the preview.
    /// </summary>
    public override bool DrawMenuArt(ScriptHost host, Vector2 offset, ref LayoutBox.LayoutFlags flags, bool selected, CMenu menu)
    {
        ScriptHost.ScreenMode type = host.ArtMode;
        if (type == (ScriptHost.ScreenMode)2)
        {
            PlayerController[] players = CGameTe.MainCourt.Players;
            // SelectedSlot only takes values from code 122, which keeps it in 0..3.
            PlayerController player = players[SelectedSlot];

            Rect rect = host.htd.gqw;
            // The item's rectangle is moved by the draw offset and the item position to get its
            // GUI coordinates.
            rect.position += offset + host.htd.Position;

            Camera camera = GameSettings.m_pCurrent.m_CameraMenu3D;
            bool isModelMode = host.htf.dmr(0);
            if (camera != null)
            {
                // Recompute when the camera is inactive, the slot changed, Fixed.ddr returns true
                // for the stored and current LastImpact, or the model-mode flag flipped.
                // LastSelectedSlot starts at -1, so the first draw always recomputes.
                if (!camera.gameObject.activeSelf || SelectedSlot != LastSelectedSlot || Fixed.ddr(LastCharSheetStats, player.LastImpact) || isModelMode != LastCamera3DFlag)
                {
                    LastSelectedSlot = SelectedSlot;
                    LastCharSheetStats = player.LastImpact;
                    LastCamera3DFlag = isModelMode;
                    float height = 1.7112501f;
                    float scale = 2f;
                    // Distance at which the camera's view is exactly one unit tall: 0.5 / tan(fov
                    // / 2). With fov 60, tan 30° ≈ 0.577, giving about 0.866.
                    float standardDist = (0.5f / Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad));
                    // Default framing: with standardDist 0.866, depth = 2 × 1.7112501 × 1.1 ×
                    // 0.866 ≈ 3.26.
                    float depth = scale * height * 1.1f * standardDist;

                    // Outside model mode height grows by 0.02 per unit of player.LastImpact.dde()
                    // above 200, so dde() = 250 adds 1.0; below 200 nothing is added.
                    if (isModelMode)
                    {
                        // Model mode derives both height and depth from dde() and drops the rect
                        // enlargement. With dde() = 100: height = 1.85 and depth = 0.25 × 0.866 ≈
                        // 0.22.
                        height = player.LastImpact.dde() * 0.01f * 1.85f;
                        depth = player.LastImpact.dde() * 0.01f * standardDist * 0.25f;
                        scale = 1f;
                    }
                    else
                        height += 2f * Mathf.Max(0f, player.LastImpact.dde() - 200f) * 0.01f;

                    rect = RectUtil.ToScreenRect(rect);
                    // Unity's Camera.pixelRect counts y from the bottom of the screen while the
                    // menu rect counts from the top, so y is flipped using the rect's bottom edge.
                    rect.y = Screen.height - rect.yMax;
                    // Grows the rect by scale around its center. The position must use the old
                    // size before the size itself is scaled, or the offset would be doubled. With
                    // scale 2, a 100×200 rect at (50, 50) has center (100, 150), moves to (0, -50)
                    // and becomes 200×400.
                    rect.position = rect.center - rect.size * scale * 0.5f;
                    rect.size *= scale;
                    // The player is put depth ahead of the camera's local position and half the
                    // height below it, so the camera faces the middle of that height.
                    player.Transform.localPosition = camera.transform.localPosition + new Vector3(0, -height * 0.5f, depth);
                    camera.pixelRect = rect;
                    // Clip planes bracket the player by 2 units on each side, with the near plane
                    // kept at 0.1 or more. Depth 3.26 gives 1.26 to 5.26; model-mode depth 0.22
                    // gives 0.1 to 2.22.
                    camera.nearClipPlane = Mathf.Max(0.1f, depth - 2);
                    camera.farClipPlane = depth + 2f;
                    // Only the selected player's instance stays active; the others are hidden and
                    // their animation kind set to AnimId.bhx.
                    for (int i = 0; i < players.Length; ++i)
                    {
                        PlayerController other = players[i];
                        if (other.Instance != null)
                        {
                            other.Instance.SetActive(i == SelectedSlot);
                            if (i != SelectedSlot)
                                other.Animator.CurrentKind = AnimId.bhx;
                        }
                    }
                }
            }
            // The angle config counts 4096 steps per full turn, negated: CharSheetAng 1024 gives
            // -90°. It is applied on every call, so a config change rotates the preview without a
            // recompute.
            player.Transform.localEulerAngles = new Vector3(0, -ConfigStore.Config.ene("Intern", "CharSheetAng", 0f) * 360f / 4096f, 0);
            player.MenuModel.SetVisible();
            GameSettings.m_VisibilityCameraMenu3D.SetVisible();
            CGameTe.NeedsRefresh = true;
            return false;
        }
        return base.DrawMenuArt(host, offset, ref flags, selected, menu);
    }

    /// <summary>
    /// Releases the caches first, then ReleaseResources.
    /// </summary>
    internal void ClearAll()
    {
        ReleaseCaches();
        ReleaseResources();
    }

    /// <summary>
    /// Frees the art set through cwr and drops the reference, clears the art cache, then nulls
    /// every stored demo name and block, so the next LoadDmoInfo allocates blocks again.
    /// </summary>
    internal void ReleaseCaches()
    {
        if ((object)artSet != null)
        {
            ((TextureGroup)artSet).cwr();
            artSet = null;
        }
        ClearArtCache();
        for (int i = 0; i < DemoNameCache.Length; ++i)
        {
            if (DemoNameCache[i] != null)
            {
                for (int j = 0; j < DemoNameCache[i].Length; ++j)
                    DemoNameCache[i][j] = null;
                DemoNameCache[i] = null;
            }
        }
    }

    /// <summary>
    /// The check looks only at PauseMenu; OptionsMenu is updated together with it under the same
    /// condition.
    /// </summary>
    public override void RefreshMenuState(CMenu.a state)
    {
        base.RefreshMenuState(state);
        if ((object)CGameTe.MainCourt.PauseMenu != null)
        {
            if ((int)GameSettings.m_Menu <= 0 || (!Localizer.hlq && Localizer.hzf))
            {
                Localizer.dkz(CGameTe.MainCourt.PauseMenu, (CMenu.a)13);
                Localizer.dkz(CGameTe.MainCourt.OptionsMenu, (CMenu.a)13);
            }
        }
    }

    /// <summary>
    /// Runs the base ExecuteAction directly, skipping this class's switch, for callers that need
    /// the inherited handling of a code this class also handles.
    /// </summary>
    public bool ExecuteBase(ScriptHost host, ref int pos, int delta, ref bool cond, ref int x, ScriptHost hook = null)
    {
        return base.ExecuteAction(host, ref pos, delta, ref cond, ref x, hook);
    }

    /// <summary>
    /// Runs the call at host.htm[pos] using the code MapCommandToAction assigned; besides CommandId
    /// values it handles several plain numbered codes. Handled cases return false. Codes 18 and 13
    /// do their local work and then break, so the base ExecuteAction also runs for them, as it does
    /// for any code not listed.
    /// </summary>
    public override bool ExecuteAction(ScriptHost host, ref int pos, int delta, ref bool cond, ref int x, ScriptHost hook = null)
    {
        ScriptHost.ScriptCall call = host.htm[pos];
        CommandId command = (CommandId)call.Command;
        switch (command)
        {
            case (CommandId)91:
                GameSettings.m_pCurrent.SetPause(!GameSettings.m_Pause, 1);
                return false;
            case (CommandId)25:
                // Acts only outside phases 4 and 5. When MatchState2.ieg is 6 the request is
                // stored as pending network action 2 or 1, chosen by MatchState2.ima, instead of
                // finishing the match; either way the peer state is sent.
                if ((int)CGameTe.MainCourt.Phase < 4 || (int)CGameTe.MainCourt.Phase >= 6)
                {
                    if (MatchState2.ieg == (MatchState2.EStatus)6)
                    {
                        CGameTe.PendingNetAction = MatchState2.ima ? 2 : 1;
                        CGameTe.UpdateMenuFlags();
                    }
                    else
                        CGameTe.MainCourt.FinishMatch(1, true);
                    NetworkMatchSession.SendPeerState((MatchState2.PeerState)9, true);
                }
                return false;
            case CommandId.UpdateStats:
                CGameTe.MainCourt.WriteStatistics(false);
                return false;
            case CommandId.Replay:
                cond = CGameTe.StartReplay();
                return false;
            case CommandId.StopReplay:
                CGameTe.EndReplay();
                return false;
            case (CommandId)122:
                string sheetName = call.hso.dmw(-1);
                // Slot is clamped at 0 and taken modulo 4: 5 gives 1, -3 gives 0.
                SelectedSlot = Mathf.Max(0, call.hso.dmp(0)) % 4;
                PlayerController curCharInfo = CGameTe.MainCourt.Players[Mathf.Max(0, SelectedSlot)];
                curCharInfo.configName = sheetName;
                curCharInfo.LoadTalent(curCharInfo.configName);
                // The display name comes from the sheet's own section, key Name, falling back to
                // Player.
                curCharInfo.Bank.Name = ConfigStore.Config.emz(sheetName, "Name", "Player");
                curCharInfo.ApplyPlayerModel(true);
                // The menus' player gets its in-game section and coaching entries, as a match's
                // players do, for setcoachstrategy and copycoachstrategytoclipboard.
                curCharInfo.InitInGameState();
                curCharInfo.UpdateCoachingDisplay();
                return false;
            case CommandId.TrainConfig:
                CGameTe.ApplyTrainingTick(host, call, delta, ref cond, ref x);
                return false;
            case CommandId.AutoRetrain:
                CGameTe.ApplyTrainingToAll(call);
                return false;
            case CommandId.ResetStat:
                string stats = call.hso.gjz.GetTextOrDefault("", false);
                // Only player 0 is affected; missing text becomes an empty string.
                CGameTe.MainCourt.Players[0].SaveDefaultState(stats);
                return false;
            case CommandId.DeletePlayer:
                // Builds the file name from parameter 0 with the .Ini extension through
                // FileUtil.eis, resolves it with GameSettings.cnq and hands the path to
                // FileUtil.eim.
                FileUtil.eim(GameSettings.cnq(FileUtil.eis(call.hso.dmw(0), ".Ini"), null));
                return false;
            case (CommandId)67:
            case (CommandId)68:
            case (CommandId)74:
            case (CommandId)83:
            case CommandId.RejectClient:
            case CommandId.Rematch:
            case CommandId.CancelEloPenalty:
                // Every listed code is forwarded to the network session first.
                NetworkMatchSession.HandleMenuCommand(host, ref pos, delta, ref cond, ref x, hook);
                // && binds tighter than ||, so the PlayerCfg == 4 check applies only to
                // RejectClient, while code 68 always re-applies the player setup.
                if (call.Command == (ScriptHost.CommandCode)68 || (int)call.Command == (int)CommandId.RejectClient && ConfigStore.Config.enb("NW_Intern", "PlayerCfg", 0, true) == 4)
                    NetworkMatchSession.ApplyPlayerSetup(true);
                return false;
            case (CommandId)86:
                // The result is forced only when the fault count differs from ConfigStore.dzl for
                // the current MatchState2.ima and the Elo change was positive. Elapsed time is
                // ConfigStore.ive minus the start time, rounded to a whole number.
                bool force = CGameTe.MainCourt.FaultCount != ConfigStore.dzl(MatchState2.ima) && CGameTe.EloChangedPositive;
                MatchState2.PostResult(call.hso, call.hso.dmp(0), Mathf.RoundToInt((float)(ConfigStore.ive - CGameTe.StartTime)), force);
                return false;
            case CommandId.GetNbGameElo:
                int ng = ConfigStore.Config.enb("OnlineRanking", "NbGame", 0, true);
                int nn = ConfigStore.Config.enb("OnlineRanking", "NbGiveUp", 0, true);
                // Percentage of given-up games, rounded half up by adding ng/2 before dividing: ng
                // 7 and nn 2 give (200 + 3) / 7 = 29, shown as "7 -29%". Zero games give 0%
                // instead of dividing by zero.
                NetworkMatchSession.StatusText = string.Format("{0:D} -{1:D}%", ng, ng != 0 ? ((nn * 100) + (ng >> 1)) / ng : 0);
                call.hso.dmx(NetworkMatchSession.StatusText, -1, false);
                return false;
            case CommandId.UpdateHelper:
                // Skipped while MatchState2.ieg is above 0 and in demo mode 2.
                if ((int)MatchState2.ieg <= 0 && GameSettings.m_DemoMode != (DemoMode)2)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        PlayerController charInfo = CGameTe.MainCourt.Players[i];
                        // Only players whose Profile.Soul is PlayerRole.fdp are reconfigured, each
                        // from its own config section.
                        if (charInfo.Profile.Soul == PlayerRole.fdp)
                        {
                            // AutoPos defaults to 2 and is clamped to 0..2; Level is Preview + 1,
                            // so the default Preview of 2 gives level 3.
                            charInfo.Profile.AutoPos = (AutoPosition)Mathf.Clamp(ConfigStore.Config.enb(charInfo.configName, "AutoPos", 2, true), 0, 2);
                            charInfo.Profile.Level = (sbyte)(ConfigStore.Config.enb(charInfo.configName, "Preview", 2, true) + 1);
                            charInfo.UpdateLevelPhase();
                            charInfo.Boost = new Fixed(ConfigStore.Config.emz(charInfo.configName, "BallDiffScale", "1"));
                            charInfo.DefenseStat = new Fixed(ConfigStore.Config.emz(charInfo.configName, "PrecisionScale", "1"));

                            // Values for which Fixed.dee(value, 0) holds are replaced with
                            // Fixed.dda(1) before being copied into the profile.
                            if (Fixed.dee(charInfo.Boost, 0))
                                charInfo.Boost = Fixed.dda(1);
                            if (Fixed.dee(charInfo.DefenseStat, 0))
                                charInfo.DefenseStat = Fixed.dda(1);

                            charInfo.Profile.fek = charInfo.Boost.dde();
                            charInfo.Profile.PrecisionScale = charInfo.DefenseStat.dde();
                            // Player 0 alone also drives court positions: 0 when Fixed.def(Boost,
                            // 1) holds, otherwise -1.
                            if (i == 0)
                                CGameTe.MainCourt.SyncPlayerPositions(Fixed.def(charInfo.Boost, 1) ? 0 : -1);
                        }
                    }
                    if (GameSettings.m_DemoMode == (DemoMode)1)
                        CGameTe.MainCourt.IsFlipped = true;
                }
                return false;
            case CommandId.UpdateSimpleSkill:
                string sheetToLoad = call.hso.dmw(0);
                // Here the slot is clamped to 0..3 rather than wrapped, so 5 gives 3, not 1 as
                // with % 4 in the other cases.
                int n = Mathf.Clamp(call.hso.dmp(1), 0, 3);
                PlayerController curCharInfo3 = CGameTe.MainCourt.Players[n];
                curCharInfo3.Load(sheetToLoad, false);
                curCharInfo3.UpdateLevelPhase();
                // Stats are published under InGame_p1 through InGame_p4, one-based from the slot.
                curCharInfo3.PublishSkillStats(string.Format("InGame_p{0:D}", n + 1));
                return false;
            case CommandId.SetOutfitCfg:
                int n2 = Mathf.Max(0, call.hso.dmp(0)) % 4;
                PlayerController charInfo2 = CGameTe.MainCourt.Players[n2];
                // Parses the outfit code from parameter 1 into the player's Bank using the
                // Outfit_Shortcut section, then saves the outfits under the player's config name.
                CGame.WorldTour.ParseOutfitCode(charInfo2.Bank, call.hso.dmw(1), ConfigStore.Config.emr("Outfit_Shortcut", false, false), true, false);
                charInfo2.Bank.SaveOutfits(charInfo2.configName, false);
                return false;
            case CommandId.GetOutfitCfg:
                int n3 = Mathf.Max(0, call.hso.dmp(0)) % 4;
                PlayerController charInfo3 = CGameTe.MainCourt.Players[n3];
                CGame.WorldTour.BuildOutfitString(charInfo3.Bank);
                return false;
            case CommandId.CopyCoachStrategyToClipboard:
                int playerID1 = Mathf.Max(0, call.hso.dmp(0)) % 4;
                // idd counts parsed parameters; the name is passed only when the optional second
                // one was given, otherwise null.
                string strategyName1 = call.hso.idd > 1 ? call.hso.dmw(1) : null;
                CGameTe.MainCourt.Players[playerID1].ExportStrategy(strategyName1);
                return false;
            case CommandId.SetCoachStrategy:
                int playerID2 = Mathf.Max(0, call.hso.dmp(0)) % 4;
                string strategyName2 = call.hso.dmw(1);
                CGameTe.MainCourt.Players[playerID2].ImportStrategy(strategyName2, false);
                return false;
            case CommandId.PlayAnim:
                // Animates the player chosen by SelectedSlot; talent and animations are reloaded
                // first so the clip set matches the current sheet.
                PlayerController curCharInfo5 = CGameTe.MainCourt.Players[SelectedSlot];
                curCharInfo5.LoadTalent(curCharInfo5.configName);
                curCharInfo5.ApplyAnimations(false);
                // The parameter is clamped to -2..68. AnimId.bhx is shown as AnimId.bnc, and
                // AnimId.bkz plays the T-Pose state directly on the Animator instead of going
                // through PlayNow.
                AnimId curAnim = (AnimId)Mathf.Clamp(call.hso.dmp(0), -2, 68);
                CGameTe.MenuAnimation = curAnim == AnimId.bhx ? AnimId.bnc : curAnim;
                if (curAnim == AnimId.bkz)
                {
                    curCharInfo5.Animator.AnimatorComponent.Play("T-Pose");
                    curCharInfo5.Animator.CurrentKind = curAnim;
                }
                else
                    curCharInfo5.Animator.PlayNow(CGameTe.MenuAnimation, 0f, 0);

                AnimatorWatcher animAuthorUpdate = GameSettings.m_pCurrent.GetComponent<AnimatorWatcher>();
                // The watcher is enabled and tied to this animator only for non-negative ids.
                if ((int)curAnim >= 0)
                {
                    animAuthorUpdate.enabled = true;
                    animAuthorUpdate.Controller = curCharInfo5.Animator;
                }
                else
                {
                    animAuthorUpdate.enabled = false;
                }

                // Stores the current animation's Author in Intern/AnimAuthor, or -1 when the id is
                // negative or has no author.
                ConfigStore.Config.enf("Intern", "AnimAuthor", (int)CGameTe.MenuAnimation >= 0 && curCharInfo5.Animations[(int)CGameTe.MenuAnimation].Author != null ? curCharInfo5.Animations[(int)CGameTe.MenuAnimation].Author : "-1");
                return false;
            case CommandId.UpdateCamera3D:
                // Parameter 0 is the range compared with MaxDistance, parameter 1 the distance
                // compared with MinDistance.
                float range = call.hso.dmq(0);
                float dist = call.hso.dmq(1);
                if (CGameTe.MainCamera.MinDistance != dist || CGameTe.MainCamera.MaxDistance != range || (int)CGameTe.CameraShotType != CGameTe.CameraModeEntry.cme())
                {
                    // When anything changed and AutoClearCustom is on (default true),
                    // Camera/Custom is reset to 0; SetupCamera runs either way.
                    if (ConfigStore.Config.ena("Camera", "AutoClearCustom", true))
                        ConfigStore.Config.eni("Camera", "Custom", 0d);
                }
                CGameTe.SetupCamera(CGameTe.MainCamera, range, dist, true);
                return false;
            case CommandId.UpdateCrowdDensity:
                CGameTe.MainCourt.Stadium.Prepare(false);
                return false;
            case CommandId.GetMatchLogName:
                int nextDmo;
                // Returns the built name as text, or the number -1 when none was built.
                string dmo = CGameTe.BuildMatchLogName(call.hso.dmr(0), out nextDmo, true);
                if (dmo != null)
                    call.hso.dmx(dmo, -1, false);
                else
                    call.hso.dmu(-1d, -1);
                return false;
            case CommandId.FormatTeamName:
                CGameTe.MainCourt.UpdateScoreText(call);
                return false;
            case CommandId.SetIntcMatch:
                // With a loaded TrainingClub match, builds the score text, stores it in the info
                // board entry and returns it; otherwise returns -1.
                if (CGame.WorldTour.LoadMatchFile("TrainingClub", false))
                {
                    CCourt court = CGameTe.MainCourt;
                    IniFile.CEntry entry = CGameTe.InfoBoardEntry.gjz;
                    string scoreString = string.Empty;
                    // Example: CurrentPlayer 1 with PointHistory [[6,4],[3,5]] and FaultCounts
                    // [0,2] gives "6/4 3/5 - " followed by the localized Score01 and Score03 texts
                    // joined by a colon.
                    for (int i = 0; i < court.CurrentPlayer + 1; ++i)
                        scoreString += string.Format("{0}{1:D}/{2:D}", i != 0 ? " " : string.Empty, court.PointHistory[i][0], court.PointHistory[i][1]);
                    for (int i = 0; i < 2; ++i)
                        ScoreNames[i] = string.Format("Score0{0:D}", court.FaultCounts[i] + 1);
                    scoreString += string.Format(" - {0}:{1}", Localizer.dlq(ScoreNames[0], true, false), Localizer.dlq(ScoreNames[1], true, false));
                    entry.elt(scoreString);
                    call.hso.dmx(scoreString, -1, false);
                }
                else
                    call.hso.dmu(-1d, -1);
                return false;
            case CommandId.DeleteTcMatch:
                // Resolves TrainingClub.match through GameSettings.cnq and hands the path to
                // FileUtil.eim.
                FileUtil.eim(GameSettings.cnq("TrainingClub.match", null));
                return false;
            case (CommandId)18:
                GameSettings.m_pCurrent.cna();
                break;
            case (CommandId)13:
                CGameTe.UpdateVolumes();
                break;
            case CommandId.LoadDmoInfo:
                int fileCount = 0;
                // A non-zero parameter 1 skips loading each demo, so every file found is counted;
                // otherwise files for which CGameTe.TryLoadDemo fails are left out and not
                // counted.
                bool dmoSizeOnly = call.hso.dmo(1) != 0d;
                foreach (string dmoFile in FileUtil.ehv(GameSettings.m_DataFolder + "Profiles/Demos/", "*.dmo", true, false, false, false))
                {
                    if (!dmoSizeOnly)
                    {
                        // GameSettings.m_DemoName is set before each load attempt and stays at the
                        // last file tried.
                        GameSettings.m_DemoName = dmoFile;
                        if (!CGameTe.TryLoadDemo(true))
                            continue;
                    }
                    // Names are packed by count: fileCount 2345 goes to block 2, index 345. At
                    // fileCount 100,000 the block index reaches 100 and the scan stops with a
                    // warning.
                    int listIndex = fileCount / DemoBlockSize;
                    if (listIndex >= DemoBlockCount)
                    {
                        Debug.LogWarningFormat("Warning: too much .dmo files ! (Max = {0:D})\n", DemoBlockSize * DemoBlockCount);
                        break;
                    }
                    // Blocks are allocated only when first needed.
                    if (DemoNameCache[listIndex] == null)
                        DemoNameCache[listIndex] = new string[DemoBlockSize];
                    int indexInList = fileCount % DemoBlockSize;
                    DemoNameCache[listIndex][indexInList] = FileUtil.eis(FileUtil.eiu(dmoFile), string.Empty);
                    ++fileCount;
                }
                // Returns the number of names stored, which is the count of indices GetDmoName can
                // serve.
                call.hso.dmu((double)fileCount, -1);
                return false;
            case CommandId.GetDmoName:
                int index = (int)call.hso.dmo(0);
                // Casting to uint turns negative indices into huge ones: -1 becomes 4294967295,
                // block 4294967, which fails the range check.
                uint listIndex2 = (uint)index / DemoBlockSize;
                if (listIndex2 >= DemoBlockCount)
                {
                    Debug.LogWarningFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n", index, DemoBlockSize * DemoBlockCount);
                    call.hso.dmx("OutOfRange", -1, false);
                    return false;
                }
                index %= DemoBlockSize;
                // A block that was never allocated, or an index inside an allocated block that is
                // only partly filled, returns OutOfRange.
                if (DemoNameCache[(int)listIndex2] == null || DemoNameCache[(int)listIndex2][index] == null)
                {
                    Debug.LogWarningFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n", index, DemoBlockSize * DemoBlockCount);
                    call.hso.dmx("OutOfRange", -1, false);
                }
                else
                    call.hso.dmx(DemoNameCache[(int)listIndex2][index], -1, false);
                return false;
            case CommandId.DemoSkip:
                ReplayStopFlags demoFilters = ReplayStopFlags.bsg;
                // Parameters 4 to 10 set bits 0 to 6 on top of ReplayStopFlags.bsg: with only 4
                // and 6 true, 1 | 4 = 5 is added.
                for (int i = 0; i < 7; ++i)
                {
                    if (call.hso.dmr(4 + i))
                        demoFilters |= (ReplayStopFlags)(1 << i);
                }
                // Parameters 0 to 3 are the effect and three flags passed straight to
                // StartReplayMode.
                CGameTe.StartReplayMode((Effect)call.hso.dmp(0), call.hso.dmr(1), call.hso.dmr(2), call.hso.dmr(3), demoFilters);
                return false;
            case CommandId.GetCrashLogUploadProgress:
                // Progress as a floored percent (0.456 gives 45), -1 without a request, and 0 when
                // an upload is flagged but no request exists yet.
                float upProgress = (object)CGameTe.CrashUploadRequest != null ? Mathf.FloorToInt(CGameTe.CrashUploadRequest.uploadProgress * 100f) : -1f;
                if (CGameTe.UploadInProgress && upProgress < 0f)
                    upProgress = 0f;
                call.hso.dmu((double)upProgress, -1);
                return false;
            case CommandId.SendCrashReport:
                // Exactly two parameters start the upload with both texts; one parameter only
                // clears IsClosing.
                if (call.hso.idd == 2)
                    CGameTe.StartUploadCrashReport(call.hso.dmw(0), call.hso.dmw(1));
                else
                    CGameTe.IsClosing = false;
                return false;
            case CommandId.UpdateCourtLod:
                CGameTe.MainCourt.ApplyVisibility(call.hso.dmp(0), false);
                return false;
            case CommandId.UpdateShadowCasting:
                CGameTe.MainCourt.ApplyShadowQuality(call.hso.dmp(0));
                return false;
            case CommandId.UpdateComments:
                Commentary.ApplySettings();
                return false;
            case CommandId.BenchmarkGpu:
                int benchmarkScore;
                // Returns the benchmark result × 0.001 as text with one decimal, so 1234 gives
                // "1.2".
                call.hso.dmx((CGameTe.RunGpuBenchmark(out benchmarkScore) * 0.001f).ToString("0.0"), -1, false);
                // With a parameter whose link is a ValueReference.FilterSink, the raw
                // benchmarkScore is also written into that sink's item parameters.
                if (call.hso.idd > 0)
                {
                    ValueReference.FilterSink sink = call.hso.dml(0).Link as ValueReference.FilterSink;
                    if ((object)sink != null)
                        sink.ItemParams.dmu((double)benchmarkScore, -1);
                }
                return false;
            case CommandId.UpdateUmpire:
                CGameTe.MainCourt.LoadUmpireAnnouncement(false);
                return false;
            case CommandId.UpdateDangerZone:
                CGameTe.MainCourt.RefreshDangerTexture();
                return false;
        }
        return base.ExecuteAction(host, ref pos, delta, ref cond, ref x, hook);
    }

    /// <summary>
    /// Builds a named selection list from the key's prefix: Animation/ lists playable clips,
    /// Outfit/ lists texture files, Sounds/ lists sound sets, and Ini/ splits a config value.
    /// Entries are gathered in list.hup keyed by name, then copied into list.cpc, sorted and
    /// numbered. nbBuiltIn counts entries treated as built-in and feeds only the log line. Keys
    /// with other prefixes go to the base handler.
    /// </summary>
    public override Localizer.AnimationTable BuildCommandList(string listKey, ScriptHost host = null)
    {
        Localizer.AnimationTable list = new Localizer.AnimationTable(listKey);
        bool handled = true;
        int nbBuiltIn = 0;
        if (ConfigStore.ecd(listKey, "Animation/", 0))
        {
            string anim = listKey.Substring("Animation/".Length);
            int animIndex;
            // Case-insensitive linear search; when nothing matches, animIndex ends at
            // AnimNames.Length, which the check below reports as unknown.
            for (animIndex = 0; animIndex < PlayerController.AnimNames.Length; ++animIndex)
            {
                if (string.Equals(PlayerController.AnimNames[animIndex], anim, System.StringComparison.InvariantCultureIgnoreCase))
                    break;
            }
            if (PlayerController.IsAnimMissing((AnimId)animIndex))
            {
                if (animIndex < PlayerController.AnimNames.Length)
                {
                    string animHideKey = "HiddenAnim_" + PlayerController.AnimNames[animIndex];
                    IniFile.CSection animHideSection = ConfigStore.Config.emr(animHideKey, false, false);
                    // Hashes are initialized before the animation lists are read.
                    PlayerController.InitAnimHashes();

                    for (int subAnimID = 0; subAnimID < PlayerController.AnimLists[animIndex].Length; ++subAnimID)
                    {
                        CAnimList.CAnimInfo[] animList = PlayerController.AnimLists[animIndex][subAnimID].m_List;
                        // Only clips from the last sub-list are flagged and counted as built-in.
                        bool lastSubAnim = subAnimID == (PlayerController.AnimLists[animIndex].Length - 1);
                        for (int animID = 0; animID < animList.Length; ++animID)
                        {
                            CAnimList.CAnimInfo info = animList[animID];
                            // A hidden clip appears only when the HiddenAnim_ section for this
                            // animation sets that clip's key to show; clips without a strike clip
                            // are skipped.
                            if (info.m_Hidden && !((object)animHideSection != null && animHideSection.elz(info.m_Name, null, true) == "show"))
                                continue;
                            if (info.m_Strike == (AnimationClip)null)
                                continue;
                            info.m_Name = Localizer.AnimationTable.CEntry.dig(info.m_Name);
                            // Names are normalized by CEntry.dig and written back; the first clip
                            // with a given name wins.
                            if (list.hup.ContainsKey(info.m_Name))
                                continue;
                            string nameL = info.m_Name.ToLowerInvariant();
                            list.hup.Add(info.m_Name, new Localizer.AnimationTable.CEntry(info.m_Name, nameL, lastSubAnim));
                            if (lastSubAnim)
                                ++nbBuiltIn;
                        }
                    }
                }
                else
                    Debug.LogWarningFormat("Warning: unknown animation '{0}'{1}\n", listKey, host != null ? host.Location() : string.Empty);
            }
        }
        else if (ConfigStore.ecd(listKey, "Outfit/", 0))
        {
            string cat = listKey.Substring("Outfit/".Length);
            // The folder comes from the Outfit_Path section under the category name; without it
            // the list stays empty and a warning is logged.
            string path = ConfigStore.Config.emz("Outfit_Path", cat, (string)null);
            if (path != null)
            {
                path = "Players/Textures/" + path;
                PlayerController.InitTextureBundle();
                // Files found in the texture bundle count as built-ins; the loop below merges
                // further names for each extension in FileUtil.ixs, using BaseName for the first,
                // Materials for the last and SubMeshes for the rest.
                string[] names = PlayerController.TextureBundle.ListFiles(path, "*.*", false, true, true, !CGameTe.fn().m_UseBundle);
                if (names == null || names.Length == 0)
                    Debug.LogWarningFormat("Warning: didn't find any Built-in files for the List '{0}'\n", listKey);
                else
                    nbBuiltIn = names.Length;
                for (int i = 0; i < FileUtil.ixs.Length; ++i)
                {
                    FileUtil.b postfix = i == 0 ? FileUtil.b.BaseName : i == (FileUtil.ixs.Length - 1) ? FileUtil.b.Materials : FileUtil.b.SubMeshes;
                    names = FileUtil.ehy(path, "*" + FileUtil.ixs[i], true, false, names, postfix, true, false);
                }
                string[] outfitList2ndPass = null;
                int outfitCount = nbBuiltIn;
                string prevName = null;
                // Two passes compact the names without a growing list: pass 0 nulls unwanted names
                // and counts survivors, pass 1 copies survivors into an array of that size. Names
                // matched by ConfigStore.ecc against _normal, _metal or _mask, and names equal
                // ignoring case to the one just before, are dropped. Each dropped name among the
                // first outfitCount positions lowers nbBuiltIn, keeping the built-in count aligned
                // with the front of the compacted array.
                for (int pass = 0; pass < 2; ++pass)
                {
                    int writeID = 0;
                    for (int i = 0; i < names.Length; ++i)
                    {
                        string outfitName = names[i];
                        if (pass == 0)
                        {
                            string outfitNameL = outfitName.ToLowerInvariant();
                            if (ConfigStore.ecc(outfitNameL, "_normal") || ConfigStore.ecc(outfitNameL, "_metal") || ConfigStore.ecc(outfitNameL, "_mask") || outfitNameL == prevName)
                                names[i] = null;
                            else
                                ++writeID;
                            // prevName updates even for dropped names, so a run of equal names
                            // keeps only its first one.
                            prevName = outfitNameL;
                        }
                        else if (pass == 1)
                        {
                            if (outfitName != null)
                                outfitList2ndPass[writeID++] = outfitName;
                            else if (i < outfitCount)
                                --nbBuiltIn;
                        }
                    }
                    if (pass == 0)
                        outfitList2ndPass = new string[writeID];
                    else
                        CAssert.Check(writeID == outfitList2ndPass.Length, "");
                }
                // Example: names A, a, B, C with outfitCount 2 compact to A, B, C and nbBuiltIn
                // falls to 1, so only A is flagged built-in.
                for (int i = 0; i < outfitList2ndPass.Length; ++i)
                {
                    string name = outfitList2ndPass[i];
                    Localizer.AnimationTable.CEntry entry = new Localizer.AnimationTable.CEntry(name, name.ToLowerInvariant(), i < nbBuiltIn);
                    string outfitCfgPath = path + "/" + name;
                    // An outfit with its own ini file may set Desc/RandomWeight; only weights
                    // other than 1 set list.huq and are added to list.hur, so hur sums the
                    // non-default weights alone.
                    if (FileUtil.eil(outfitCfgPath, true))
                    {
                        float prob = (new IniFile(outfitCfgPath, true, false)).ene("Desc", "RandomWeight", 1f);
                        if (prob != 1f)
                        {
                            list.huq = true;
                            list.hur += prob;
                            entry.z = prob;
                        }
                    }
                    list.hup.Add(name, entry);
                }
            }
            else
                Debug.LogWarningFormat("Warning: cannot find '/Outfit_Path/{0}' in GameSys.ini for the Outfit List '{1}'{2}\n", cat, listKey, host != null ? host.Location() : string.Empty);
        }
        else if (ConfigStore.ecd(listKey, "Sounds/", 0))
        {
            string soundType = "Sounds/";
            string baseName = listKey.Substring(soundType.Length);
            string altBaseName = null;
            // UmpireEN_ lists both the UK and US sets; names are later cut by baseName's length,
            // so both prefixes must be equally long, as checked below.
            if (baseName == "UmpireEN_")
            {
                baseName = "UmpireUK_";
                altBaseName = "UmpireUS_";
            }
            string previewName = baseName + "*.*";

            // The built-in folder list is read once and cached together with a lowercase copy for
            // matching.
            if (SoundBuiltins == null)
            {
                SoundBuiltins = ConfigStore.ebi(FileUtil.ehb("Sounds/BuiltinFolderList", true), new char[] { '\n' });
                SoundBuiltinsLower = ConfigStore.ebl(SoundBuiltins);
            }

            string[] builtins = null;
            string baseNameL = baseName.ToLowerInvariant();
            string altBaseNameL = altBaseName != null ? altBaseName.ToLowerInvariant() : null;
            // Pass 0 counts the matching built-ins, then the array is allocated and pass 1 fills
            // it.
            for (int pass = 0; pass < 2; ++pass)
            {
                int j = 0;
                for (int i = 0; i < SoundBuiltins.Length; ++i)
                {
                    if (ConfigStore.ecd(SoundBuiltinsLower[i], baseNameL, 0) || (altBaseName != null && ConfigStore.ecd(SoundBuiltinsLower[i], altBaseNameL, 0)))
                    {
                        if (pass == 1)
                            builtins[j] = SoundBuiltins[i];
                        ++j;
                    }
                }
                if (pass == 0)
                    builtins = new string[j];
            }
            nbBuiltIn = builtins.Length;
            // Adds matching sound files to the built-ins, then those for the alternate prefix.
            string[] names = FileUtil.ehy(soundType, previewName, true, false, builtins, FileUtil.b.Full, false, true);
            if (altBaseName != null)
            {
                CAssert.Check(altBaseName.Length == baseName.Length, "AltBaseName must have the same length as BaseName");
                previewName = altBaseName + "*.*";
                names = FileUtil.ehy(soundType, previewName, true, false, names, FileUtil.b.Full, false, true);
            }
            for (int j = 0; j < names.Length; ++j)
            {
                // Strips the prefix, so UmpireUS_Ace becomes Ace.
                string listName = names[j].Substring(baseName.Length);
                list.hup.Add(listName, new Localizer.AnimationTable.CEntry(listName, listName.ToLowerInvariant(), ConfigStore.ebv(listName, 0) == j + 1));
            }
        }
        else if (ConfigStore.ecd(listKey, "Ini/", 0))
        {
            string[] parts = ConfigStore.ebg(listKey, '/');
            // Expects exactly three parts, Ini/Section/Entry.
            if (parts.Length != 3)
                Debug.LogWarningFormat("List '{0}' for Ini has format (it should be 'Ini/Section/Entry')", listKey);
            else
            {
                // The entry's value is split on spaces, so "Easy Hard" gives two items. A missing
                // entry yields one placeholder item built from the key. All items count as
                // built-in for the log line.
                string[] names = ConfigStore.ebg(ConfigStore.Config.emz(parts[1], parts[2], "<" + listKey + "-NotFound>"), ' ');
                nbBuiltIn = names.Length;
                for (int j = 0; j < names.Length; ++j)
                {
                    string name = names[j];
                    list.hup.Add(name, new Localizer.AnimationTable.CEntry(name, name.ToLowerInvariant(), false));
                }
            }
        }
        else
            handled = false;

        if (handled)
        {
            list.cpc = new Localizer.AnimationTable.CEntry[list.hup.Count];
            list.hup.Values.CopyTo(list.cpc, 0);
            // After sorting with Localizer.ibs, each entry receives its sorted position through
            // dih.
            Array.Sort(list.cpc, Localizer.ibs);
            for (int i = 0; i < list.cpc.Length; ++i)
                list.cpc[i].dih(i);
            // Logs only when list.dii() exceeds the built-in count.
            if (list.dii() > nbBuiltIn)
                Debug.LogFormat("\tCreated List '{0}' with {1} elements, including {2} built-ins", listKey, list.dii(), nbBuiltIn);
            return list;
        }
        return base.BuildCommandList(listKey, host);
    }

    /// <summary>
    /// Block array for demo names; blocks are allocated by LoadDmoInfo and released by
    /// ReleaseCaches.
    /// </summary>
    internal static string[][] DemoNameCache = new string[DemoBlockCount][];
    /// <summary>
    /// -1 matches no slot, which forces the first preview placement.
    /// </summary>
    internal static int LastSelectedSlot = -1;
    private static readonly string[] ScoreNames = new string[2];
    /// <summary>
    /// Loaded by the first Sounds/ list and kept for later ones.
    /// </summary>
    private static string[] SoundBuiltins = null;
    private static string[] SoundBuiltinsLower = null;

    /// <summary>
    /// MapCommandToAction casts these into ScriptHost.CommandCode and ExecuteAction casts them
    /// back, so each value must stay distinct from the plain numbered codes also switched on there:
    /// 13, 18, 25, 67, 68, 74, 83, 86, 91 and 122.
    /// </summary>
    internal enum CommandId
    {
        UpdateStats = 228,
        Replay = 229,
        StopReplay = 230,
        TrainConfig = 231,
        AutoRetrain = 232,
        ResetStat = 233,
        DeletePlayer = 234,
        RejectClient = 235,
        Rematch = 236,
        GetNbGameElo = 237,
        UpdateHelper = 238,
        UpdateSimpleSkill = 239,
        SetOutfitCfg = 240,
        GetOutfitCfg = 241,
        CopyCoachStrategyToClipboard = 242,
        SetCoachStrategy = 243,
        CancelEloPenalty = 244,
        PlayAnim = 245,
        UpdateCamera3D = 246,
        UpdateCrowdDensity = 247,
        GetMatchLogName = 248,
        FormatTeamName = 249,
        SetIntcMatch = 250,
        DeleteTcMatch = 251,
        LoadDmoInfo = 252,
        GetDmoName = 253,
        DemoSkip = 254,
        GetCrashLogUploadProgress = 255,
        SendCrashReport = 256,
        UpdateCourtLod = 257,
        UpdateShadowCasting = 258,
        UpdateComments = 259,
        BenchmarkGpu = 260,
        UpdateUmpire = 261,
        UpdateDangerZone = 262,
        BaseOffset = 1000,
        DmoSlotCount = 100
    }
}
