/// <summary>
/// Builds arrays, jagged grids, a three-level cube and a five-level grid of game data objects, each
/// pre-filled so callers can index and write into elements at once. Every method follows one
/// pattern: allocate the outer array at the requested length, then walk each level and fill every
/// slot with the element type's parameterless constructor. The methods share no state and need no
/// call order. They differ only in element type and depth, and the cube can also stop after
/// allocating its innermost arrays.
/// </summary>
internal static class ArrayFactory
{
    /// <summary>
    /// Returns an array of length a whose slots each hold a separate new CPlayerBnk; with a = 3 the
    /// loop runs three times and builds three instances. A length of 0 yields an empty array, and a
    /// negative length makes the allocation throw OverflowException before any constructor runs.
    /// </summary>
    internal static CPlayerBnk[] CreatePlayerBankArray(int a)
    {
        CPlayerBnk[] rtrn = new CPlayerBnk[a];
        // This loop is what lets callers skip a default check before touching an element; without
        // it the array would come back holding only default values.
        for (int i = 0; i < a; ++i) { rtrn[i] = new CPlayerBnk(); }
        return rtrn;
    }
    /// <summary>
    /// Same single-level pattern, one new TournamentScheduler.TournamentInfo per index from 0 to a
    /// - 1.
    /// </summary>
    internal static TournamentScheduler.TournamentInfo[] CreateBankHolderArray(int a)
    {
        TournamentScheduler.TournamentInfo[] rtrn = new TournamentScheduler.TournamentInfo[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.TournamentInfo(); }
        return rtrn;
    }
    /// <summary>
    /// Single-level fill for TournamentScheduler.Competition; the cost is a constructor calls, so
    /// it is linear in a.
    /// </summary>
    internal static TournamentScheduler.Competition[] CreateBankOptionArray(int a)
    {
        TournamentScheduler.Competition[] rtrn = new TournamentScheduler.Competition[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Competition(); }
        return rtrn;
    }
    /// <summary>
    /// Fills a Competitor array; each index gets its own instance, so changing one element never
    /// shows up at another index.
    /// </summary>
    internal static Competitor[] CreateFcUnitArray(int a)
    {
        Competitor[] rtrn = new Competitor[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new Competitor(); }
        return rtrn;
    }
    internal static TournamentScheduler.BankSnapshot[] CreateBankYieldArray(int a)
    {
        TournamentScheduler.BankSnapshot[] rtrn = new TournamentScheduler.BankSnapshot[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.BankSnapshot(); }
        return rtrn;
    }
    /// <summary>
    /// Single-level fill for TournamentScheduler.PlayerRecord, following the same zero and negative
    /// length rules as CreatePlayerBankArray.
    /// </summary>
    internal static TournamentScheduler.PlayerRecord[] CreateBankQuotaArray(int a)
    {
        TournamentScheduler.PlayerRecord[] rtrn = new TournamentScheduler.PlayerRecord[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.PlayerRecord(); }
        return rtrn;
    }
    internal static TournamentScheduler.Bracket3[] CreateCtTimerArray(int a)
    {
        TournamentScheduler.Bracket3[] rtrn = new TournamentScheduler.Bracket3[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Bracket3(); }
        return rtrn;
    }
    internal static TournamentScheduler.Match2[] CreateBkTileArray(int a)
    {
        TournamentScheduler.Match2[] rtrn = new TournamentScheduler.Match2[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Match2(); }
        return rtrn;
    }
    internal static TournamentScheduler.CountryInfo[] CreateCcNodeArray(int a)
    {
        TournamentScheduler.CountryInfo[] rtrn = new TournamentScheduler.CountryInfo[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.CountryInfo(); }
        return rtrn;
    }
    internal static TournamentScheduler.Fixture[] CreateBlTileArray(int a)
    {
        TournamentScheduler.Fixture[] rtrn = new TournamentScheduler.Fixture[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Fixture(); }
        return rtrn;
    }
    internal static TournamentScheduler.MatchRecord[] CreateCmMarkerArray(int a)
    {
        TournamentScheduler.MatchRecord[] rtrn = new TournamentScheduler.MatchRecord[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.MatchRecord(); }
        return rtrn;
    }
    internal static TournamentScheduler.MatchStats[] CreateDaCellArray(int a)
    {
        TournamentScheduler.MatchStats[] rtrn = new TournamentScheduler.MatchStats[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.MatchStats(); }
        return rtrn;
    }
    internal static TournamentScheduler.ChampionPath[] CreateCnPointArray(int a)
    {
        TournamentScheduler.ChampionPath[] rtrn = new TournamentScheduler.ChampionPath[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.ChampionPath(); }
        return rtrn;
    }
    internal static TournamentScheduler.Bracket2[] CreateBpBlockArray(int a)
    {
        TournamentScheduler.Bracket2[] rtrn = new TournamentScheduler.Bracket2[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Bracket2(); }
        return rtrn;
    }
    /// <summary>
    /// Fills an array of CoachState.PlayerState; the nested TournamentEntry type has its own
    /// method, CreateDyCoreItemArray, which this one does not call.
    /// </summary>
    internal static CoachState.PlayerState[] CreateDyCoreArray(int a)
    {
        CoachState.PlayerState[] rtrn = new CoachState.PlayerState[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new CoachState.PlayerState(); }
        return rtrn;
    }
    /// <summary>
    /// Builds only the outer array of TournamentEntry objects; any arrays those entries hold are
    /// left to their own constructor.
    /// </summary>
    internal static CoachState.PlayerState.TournamentEntry[] CreateDyCoreItemArray(int a)
    {
        CoachState.PlayerState.TournamentEntry[] rtrn = new CoachState.PlayerState.TournamentEntry[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new CoachState.PlayerState.TournamentEntry(); }
        return rtrn;
    }
    internal static CoachState.CoachGoal[] CreateDyItemArray(int a)
    {
        CoachState.CoachGoal[] rtrn = new CoachState.CoachGoal[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new CoachState.CoachGoal(); }
        return rtrn;
    }
    internal static CoachState[] CreateDyBaseArray(int a)
    {
        CoachState[] rtrn = new CoachState[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new CoachState(); }
        return rtrn;
    }
    /// <summary>
    /// Fills TournamentScheduler.Bracket2.TeamEntry, one instance per index.
    /// </summary>
    internal static TournamentScheduler.Bracket2.TeamEntry[] CreateBpBlockItemArray(int a)
    {
        TournamentScheduler.Bracket2.TeamEntry[] rtrn = new TournamentScheduler.Bracket2.TeamEntry[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.Bracket2.TeamEntry(); }
        return rtrn;
    }
    internal static Contract[] CreateDxNodeArray(int a)
    {
        Contract[] rtrn = new Contract[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new Contract(); }
        return rtrn;
    }
    internal static Schedule2[] CreateDwNodeArray(int a)
    {
        Schedule2[] rtrn = new Schedule2[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new Schedule2(); }
        return rtrn;
    }
    /// <summary>
    /// Fills an SOutfitCfg array with a fresh instance per slot.
    /// </summary>
    internal static SOutfitCfg[] CreateSOutfitCfgArray(int a)
    {
        SOutfitCfg[] rtrn = new SOutfitCfg[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new SOutfitCfg(); }
        return rtrn;
    }
    internal static CourtCurve.CurvePoint[] CreateRItemArray(int a)
    {
        CourtCurve.CurvePoint[] rtrn = new CourtCurve.CurvePoint[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new CourtCurve.CurvePoint(); }
        return rtrn;
    }
    /// <summary>
    /// Fills NetworkMatchSession.SyncSlot; each slot holds its own instance.
    /// </summary>
    internal static NetworkMatchSession.SyncSlot[] CreateBwEntryArray(int a)
    {
        NetworkMatchSession.SyncSlot[] rtrn = new NetworkMatchSession.SyncSlot[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new NetworkMatchSession.SyncSlot(); }
        return rtrn;
    }
    internal static NetworkMatchSession.FrameSnapshot[] CreateBwFrameArray(int a)
    {
        NetworkMatchSession.FrameSnapshot[] rtrn = new NetworkMatchSession.FrameSnapshot[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new NetworkMatchSession.FrameSnapshot(); }
        return rtrn;
    }
    /// <summary>
    /// Fills Commentary.CommentBucket, one instance per index.
    /// </summary>
    internal static Commentary.CommentBucket[] CreateTGroupArray(int a)
    {
        Commentary.CommentBucket[] rtrn = new Commentary.CommentBucket[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new Commentary.CommentBucket(); }
        return rtrn;
    }
    internal static MatchState[] CreateFeCellArray(int a)
    {
        MatchState[] rtrn = new MatchState[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new MatchState(); }
        return rtrn;
    }
    /// <summary>
    /// Builds a jagged a-by-b grid: CreateFeCellGrid(2, 3) makes 2 rows, each a distinct
    /// MatchState[3], and calls the constructor 6 times. Because rows never alias one another,
    /// writing rtrn[0][1] leaves rtrn[1][1] untouched.
    /// </summary>
    internal static MatchState[][] CreateFeCellGrid(int a, int b)
    {
        MatchState[][] rtrn = new MatchState[a][];
        for (int i = 0; i < a; ++i)
        {
            // A new row array is made for every i, so rows stay independent; with b = 0 each row
            // is an empty array rather than a missing one.
            rtrn[i] = new MatchState[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new MatchState(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Same a-by-b jagged pattern for TournamentScheduler.BracketNode; a = 0 returns an empty outer
    /// array and b is never used.
    /// </summary>
    internal static TournamentScheduler.BracketNode[][] CreateBgTileGrid(int a, int b)
    {
        TournamentScheduler.BracketNode[][] rtrn = new TournamentScheduler.BracketNode[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.BracketNode[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.BracketNode(); }
        }
        return rtrn;
    }
    internal static TournamentScheduler.CategoryInfo[][] CreateBiTileGrid(int a, int b)
    {
        TournamentScheduler.CategoryInfo[][] rtrn = new TournamentScheduler.CategoryInfo[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.CategoryInfo[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.CategoryInfo(); }
        }
        return rtrn;
    }
    internal static TournamentScheduler.Match2[][] CreateBkTileGrid(int a, int b)
    {
        TournamentScheduler.Match2[][] rtrn = new TournamentScheduler.Match2[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.Match2[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.Match2(); }
        }
        return rtrn;
    }
    internal static TournamentScheduler.Fixture[][] CreateBlTileGrid(int a, int b)
    {
        TournamentScheduler.Fixture[][] rtrn = new TournamentScheduler.Fixture[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.Fixture[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.Fixture(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Jagged grid of TournamentScheduler.RankEntry; the total number of elements is a * b.
    /// </summary>
    internal static TournamentScheduler.RankEntry[][] CreateBmTileGrid(int a, int b)
    {
        TournamentScheduler.RankEntry[][] rtrn = new TournamentScheduler.RankEntry[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.RankEntry[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.RankEntry(); }
        }
        return rtrn;
    }
    internal static TournamentScheduler.CompetRound[][] CreateBnTileGrid(int a, int b)
    {
        TournamentScheduler.CompetRound[][] rtrn = new TournamentScheduler.CompetRound[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.CompetRound[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.CompetRound(); }
        }
        return rtrn;
    }
    internal static TournamentScheduler.Pairing[][] CreateBrTileGrid(int a, int b)
    {
        TournamentScheduler.Pairing[][] rtrn = new TournamentScheduler.Pairing[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.Pairing[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.Pairing(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Three-level jagged cube of TournamentScheduler.RankingEntry. For a = 2, b = 3, c = 4 it
    /// makes 6 innermost arrays and, unless allocateOnly is set, 24 instances.
    /// </summary>
    internal static TournamentScheduler.RankingEntry[][][] CreateAiUnitCube(int a, int b, int c, bool allocateOnly = false)
    {
        TournamentScheduler.RankingEntry[][][] rtrn = new TournamentScheduler.RankingEntry[a][][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.RankingEntry[b][];
            for (int j = 0; j < b; ++j)
            {
                // The innermost arrays are always allocated, even when allocateOnly skips filling
                // them.
                rtrn[i][j] = new TournamentScheduler.RankingEntry[c];
                // With allocateOnly true the elements keep their default value, so the caller must
                // assign them before use; the structure is still fully shaped at a by b by c.
                if (!allocateOnly) for (int k = 0; k < c; ++k) { rtrn[i][j][k] = new TournamentScheduler.RankingEntry(); }
            }
        }
        return rtrn;
    }
    /// <summary>
    /// Jagged a-by-b grid of TournamentScheduler.RoundSlot, filled cell by cell.
    /// </summary>
    internal static TournamentScheduler.RoundSlot[][] CreateBzTileGrid(int a, int b)
    {
        TournamentScheduler.RoundSlot[][] rtrn = new TournamentScheduler.RoundSlot[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new TournamentScheduler.RoundSlot[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new TournamentScheduler.RoundSlot(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Five-level jagged grid of BallPhysics.SurfaceProfile. With every length 2 it creates 1 + 2 +
    /// 4 + 8 + 16 = 31 arrays and 32 instances, so the cost grows with the product of all five
    /// lengths.
    /// </summary>
    internal static BallPhysics.SurfaceProfile[][][][][] CreateSBlockHyperGrid(int a, int b, int c, int d, int e)
    {
        BallPhysics.SurfaceProfile[][][][][] rtrn = new BallPhysics.SurfaceProfile[a][][][][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new BallPhysics.SurfaceProfile[b][][][];
            for (int j = 0; j < b; ++j)
            {
                rtrn[i][j] = new BallPhysics.SurfaceProfile[c][][];
                for (int k = 0; k < c; ++k)
                {
                    rtrn[i][j][k] = new BallPhysics.SurfaceProfile[d][];
                    for (int l = 0; l < d; ++l)
                    {
                        rtrn[i][j][k][l] = new BallPhysics.SurfaceProfile[e];
                        // Only the fifth level holds SurfaceProfile instances; every level above
                        // it holds arrays.
                        for (int m = 0; m < e; ++m) { rtrn[i][j][k][l][m] = new BallPhysics.SurfaceProfile(); }
                    }
                }
            }
        }
        return rtrn;
    }
    /// <summary>
    /// Jagged grid of CCourt.CourtBehaviour, one new instance per cell.
    /// </summary>
    internal static CCourt.CourtBehaviour[][] CreateCourtCellGrid(int a, int b)
    {
        CCourt.CourtBehaviour[][] rtrn = new CCourt.CourtBehaviour[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new CCourt.CourtBehaviour[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new CCourt.CourtBehaviour(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Jagged grid of LinkedPair; each cell gets its own instance, so no cell shares one with
    /// another.
    /// </summary>
    internal static LinkedPair[][] CreateCjUnitGrid(int a, int b)
    {
        LinkedPair[][] rtrn = new LinkedPair[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new LinkedPair[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new LinkedPair(); }
        }
        return rtrn;
    }
    internal static ControlInput[][] CreateCfUnitGrid(int a, int b)
    {
        ControlInput[][] rtrn = new ControlInput[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new ControlInput[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new ControlInput(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Jagged grid of SessionRecord, with a * b constructor calls.
    /// </summary>
    internal static SessionRecord[][] CreateDaUnitGrid(int a, int b)
    {
        SessionRecord[][] rtrn = new SessionRecord[a][];
        for (int i = 0; i < a; ++i)
        {
            rtrn[i] = new SessionRecord[b];
            for (int j = 0; j < b; ++j) { rtrn[i][j] = new SessionRecord(); }
        }
        return rtrn;
    }
    /// <summary>
    /// Single-level fill for TournamentScheduler.EventList.EventEntry.
    /// </summary>
    internal static TournamentScheduler.EventList.EventEntry[] CreateCvItemArray(int a)
    {
        TournamentScheduler.EventList.EventEntry[] rtrn = new TournamentScheduler.EventList.EventEntry[a];
        for (int i = 0; i < a; ++i) { rtrn[i] = new TournamentScheduler.EventList.EventEntry(); }
        return rtrn;
    }
}
