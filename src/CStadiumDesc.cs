/*
 * Holds a stadium scene's setup data and, in Start, wires it into the main court's stadium: it
 * caches the TextMeshPro info boards, loads the court texture, colours or hides the ad sign,
 * adjusts the shadow lights' culling masks and registers prop children. BuildCrowd reads the seat
 * positions in m_SeatZone and spawns a seeded crowd, with a skeleton per active seat under one
 * root and per-seat clothing merged into one combined mesh per zone under a second root.
 * UpdateBoards pushes speed, unit and time text to the cached boards, writing only when a value
 * changes. FindAllSeats, an editor context-menu command, fills m_SeatZone from the children of
 * m_SeatRoot, so it has to run before BuildCrowd has any seats to place.
 */
using UnityEngine;
using TMPro;

public class CStadiumDesc : MonoBehaviour
{
    /// <summary>
    /// Selects how much of Start runs: Disabled returns at once, BoardsOnly stops after caching the
    /// boards, and Indoor also moves the crowd onto the "InDark" layer in BuildCrowd.
    /// </summary>
    public enum AreaKind
    {
        Default = 0,
        Indoor = 1,
        BoardsOnly = 2,
        Disabled = 3,
    }

    public int m_GroundMatOut;
    public float m_Radius = 100;

    public GameObject m_Ground;
    public GameObject m_Sign;
    public GameObject m_SeatRoot;
    public GameObject m_Extra;

    public Material m_Material;
    public Material m_AdsMaterial;
    public int m_GroundMatIn = 1;
    public float m_ColorScale = 1;

    public GameObject[] m_ServeSpeed;
    public GameObject[] m_SpeedUnit;
    public GameObject[] m_MatchTime;
    public Light[] m_ShadowingLight;

    public AreaKind m_Type;
    public GameObject m_PostProcessingProfile;
    /// <summary>
    /// Index 0 is the main judge; GetLineJudgeDepth uses index 1 only when asked and at least two
    /// are set.
    /// </summary>
    public Transform[] m_LineJudge; // For the line call judge

    [System.Serializable]
    public class CSeat
    {
        /// <summary>
        /// Position in this object's local space, written by FindAllSeats and used as the local
        /// position of the spawned crowd member.
        /// </summary>
        public Vector3 m_Pos = new Vector3();
        public float m_AngY;
    }

    [System.Serializable]
    public class CSeatZone
    {
        public GameObject m_Root;
        /// <summary>
        /// Level 1 means a near zone (CrowdDensityNear); higher levels use CrowdDensityFar and,
        /// when CStadium.UseSeatLod is set, the second entry of the crowd model grid.
        /// </summary>
        public int m_Level;
        public CSeat[] m_Seat;
    }

    /// <summary>
    /// Filled by the "Find All Seats" context command; BuildCrowd expects every zone and its m_Seat
    /// array to be non-null.
    /// </summary>
    public CSeatZone[] m_SeatZone;
    public Vector3 m_SeatForward = new Vector3(0, 0, -1);
    /// <summary>
    /// Offset for chairs laid out along a row object: z pushes each chair along its facing, y moves
    /// it vertically.
    /// </summary>
    public Vector3 m_PlaneSeatDelta = new Vector3(0, -0.03f, 0.01f);

    [Tooltip("If a chair pivot hasn't been correctly rotated in 3DS Max (and thus gives a forward vector going up or down), then use this forward instead")]
    public Vector3 m_SeatRotatedForward = new Vector3(-1, 0, 0);

    /// <summary>
    /// Degrees added to the computed facing of row objects before their chairs are laid out
    /// sideways.
    /// </summary>
    public float m_SeatB_RotY = -45;

    /// <summary>
    /// Passed to SeatMath.CountChairs; FindAllSeats raises a zero or negative value to 1 before
    /// using it.
    /// </summary>
    public int m_NbChairPerRow = 1;
    /// <summary>
    /// Extra substring that marks a child as a chair row; left empty, this test is skipped.
    /// </summary>
    public string PlaneSeatContains = string.Empty;

    public GameObject[] m_Prop;

    /// <summary>
    /// Built in Start from m_ServeSpeed, m_SpeedUnit and m_MatchTime; each stays null when its
    /// source array is null, which makes UpdateBoards skip it.
    /// </summary>
    internal TextMeshPro[] ServeSpeedBoards, SpeedUnitBoards, MatchTimeBoards;

    /// <summary>
    /// Static, so the unit text prefabs are loaded once by the first enabled instance and shared by
    /// all instances.
    /// </summary>
    static CoachCenter Prefab_MphBoard;
    static CoachCenter Prefab_KphBoard;

    /// <summary>
    /// Last values written to the boards; -1 never matches a real unit index, so the first
    /// UpdateBoards call always writes the speed unit, while an empty first match time is not
    /// written.
    /// </summary>
    int mInfoBoardSpeed = -1;
    int mInfoBoardUnit = -1;
    string mInfoBoardTime = string.Empty;

    void Start()
    {
        // A disabled area does nothing at all, not even registering with the stadium.
        if (m_Type == AreaKind.Disabled)
        {
            return;
        }

        if (CStadiumDesc.Prefab_MphBoard == null)
        {
            // Both prefabs are loaded together, so testing only the mph one is enough.
            CStadiumDesc.Prefab_MphBoard = Localizer.Load("SpeedMphBoard", true);
            CStadiumDesc.Prefab_KphBoard = Localizer.Load("SpeedKmhBoard", true);
        }

        if (m_ServeSpeed != null)
        {
            ServeSpeedBoards = new TextMeshPro[m_ServeSpeed.Length];

            for (int i = 0; i < m_ServeSpeed.Length; i++)
            {
                ServeSpeedBoards[i] = m_ServeSpeed[i].GetComponent<TextMeshPro>();
                // Each entry of m_ServeSpeed needs a TextMeshPro component, or this line throws.
                ServeSpeedBoards[i].enableCulling = true; // {C3535}
            }
        }

        if (m_SpeedUnit != null)
        {
            SpeedUnitBoards = new TextMeshPro[m_SpeedUnit.Length];

            for (int i = 0; i < m_SpeedUnit.Length; i++)
            {
                SpeedUnitBoards[i] = m_SpeedUnit[i].GetComponent<TextMeshPro>();
                SpeedUnitBoards[i].enableCulling = true; // {C3535}
            }
        }

        if (m_MatchTime != null)
        {
            MatchTimeBoards = new TextMeshPro[m_MatchTime.Length];

            for (int i = 0; i < m_MatchTime.Length; i++)
            {
                MatchTimeBoards[i] = m_MatchTime[i].GetComponent<TextMeshPro>();
                MatchTimeBoards[i].enableCulling = true; // {C3535}
            }
        }

        // Returns before registering with CGameTe.MainCourt.Stadium, so a boards-only area never
        // becomes the stadium's Desc.
        if (m_Type == AreaKind.BoardsOnly)
        {
            // That's the end of the function for the boards-only area
            return;
        }

        CStadium stadium = CGameTe.MainCourt.Stadium;
        stadium.Desc = this;

        // Captured once, before any later change, so the render settings can be put back.
        SavedAmbientIntensity = RenderSettings.ambientIntensity;
        SavedReflectionIntensity = RenderSettings.reflectionIntensity;

        if (m_Material != null)
        {
            // We update the textures only if we're actually on a court
            string path = @"Courts/Textures/";
            // With a configured skin the path gets a subfolder, for example
            // Courts/Textures/<skin>/<material name>; without one the texture comes straight from
            // Courts/Textures/.
            string skin = ConfigStore.Config.GetString(stadium.StadiumKey, "Skin", null);
            if (skin != null)
            {
                path = path + skin + @"/";
            }

            path += m_Material.name;
            m_Material.SetTexture(MenuArtSet.TextureAlpha, RectUtil.LoadTexture(path, true));
        }

        // Expose Sign Ads Color
        if (m_Sign != null)
        {
            // Uses sharedMaterial, so the colour set below changes the material asset used by
            // every renderer sharing it, not a per-object copy.
            m_AdsMaterial = m_Sign.GetComponent<MeshRenderer>().sharedMaterial;
        }

        if (m_AdsMaterial != null)
        {
            string colorString = ConfigStore.Config.GetString(stadium.StadiumKey, "SignColor", "0xFFFFFFFF"); // {C2573}
            // A bare "0" from the config is rewritten to "0x0" before parsing, so it yields a
            // fully transparent colour and hides the sign.
            Color col = CMenu.StringHexToColor(colorString == "0" ? "0x0" : colorString); // {C2092} {C2059}

            //Alpha of 0.0f means that we don't want an Ad on the court (e.g train Format of training centers).
            if (col.a > 0.0f || m_Sign == null)
            { //Ad on court
                m_AdsMaterial.color = col;
            }
            else
            { //No ad on court
                m_Sign.SetActive(false);
            }
        }

        if (m_ShadowingLight != null)
        {
            // Clearing the Menu3D bit and then setting the Player bit keeps every other layer the
            // light already affected.
            int mask_exclusion = ~(1 << LayerMask.NameToLayer("Menu3D"));
            int mask_inclusion = 1 << LayerMask.NameToLayer("Player");

            for (int i = 0; i < m_ShadowingLight.Length; i++)
            {
                m_ShadowingLight[i].cullingMask &= mask_exclusion;
                m_ShadowingLight[i].cullingMask |= mask_inclusion;
            }
        }

        // Runs last, after all lighting and material setup, using the props set on the component.
        SetupProps(m_Prop);
    }

    /// <summary>
    /// One array per prop, with one entry per direct child of that prop; the entry for a null prop
    /// stays null.
    /// </summary>
    internal DoublesNet[][] PropActors;

    /// <summary>
    /// A null argument leaves m_Prop and PropActors as they were; otherwise both are replaced.
    /// </summary>
    internal void SetupProps(GameObject[] props)
    {
        if (props == null)
        {
            return;
        }

        m_Prop = props;
        PropActors = new DoublesNet[props.Length][];

        for (int prop_i = 0; prop_i < PropActors.Length; prop_i++)
        {
            var prop = props[prop_i];
            if (prop == null)
            {
                continue;
            }

            var t = prop.transform;
            PropActors[prop_i] = new DoublesNet[t.childCount];

            for (int i = 0; i < t.childCount; i++)
            {
                var c = t.GetChild(i);
                PropActors[prop_i][i] = c.GetComponent<DoublesNet>();

                // Children without a DoublesNet get one added, so every child of a non-null prop
                // ends with a component in the array.
                if (PropActors[prop_i][i] == null)
                {
                    PropActors[prop_i][i] = c.gameObject.AddComponent<DoublesNet>();
                }
            }
        }
    }

    /// <summary>
    /// Gives every TextMeshPro under this object the given material, then rebuilds the board arrays
    /// from object names (case-insensitive), with index 0 for the "b" name and index 1 for the "f"
    /// name. Start builds its cached TextMeshPro arrays from these fields, so a call after Start
    /// changes the fields but not those caches.
    /// </summary>
    internal void AssignBoardMaterial(Material material)
    {
        TextMeshPro[] texts = GetComponentsInChildren<TextMeshPro>();
        m_ServeSpeed = new GameObject[2];
        m_SpeedUnit = new GameObject[2];
        m_MatchTime = new GameObject[2];

        for (int i = 0; i < texts.Length; i++)
        {
            GameObject go = texts[i].gameObject;
            // Renderer.material creates a per-renderer instance from the given material, while
            // fontMaterial is also set so the text component uses it.
            texts[i].GetComponent<Renderer>().material = material;
            texts[i].fontMaterial = material;

            switch (go.name.ToLowerInvariant())
            {
                case "servespeedb":
                    m_ServeSpeed[0] = go;
                    break;
                case "servespeedf":
                    m_ServeSpeed[1] = go;
                    break;
                case "servespeedb-unit":
                    m_SpeedUnit[0] = go;
                    break;
                case "servespeedf-unit":
                    m_SpeedUnit[1] = go;
                    break;
                case "matchtimeb":
                    m_MatchTime[0] = go;
                    break;
                case "matchtimef":
                    m_MatchTime[1] = go;
                    break;
                // Unknown names still receive the material; they are only left out of the board
                // arrays.
                default:
                    Debug.LogWarningFormat("InfoBoard {0} is unknown", go.name);
                    break;
            }
        }

        // Only serve speed and match time are mirrored; the unit texts are expected to follow
        // their speed board's parent.
        MirrorBoardPair(m_ServeSpeed);
        MirrorBoardPair(m_MatchTime);
    }

    /// <summary>
    /// Moves the parent of boards[0] to the spot opposite the parent of boards[1]: negating x and z
    /// is a half turn about the vertical axis through the local origin, so a front parent at (3, 2,
    /// -10) puts the back one at (-3, 2, 10), and the extra 180 degree yaw turns it to face the
    /// other way. Both entries must be set, which needs both matching named objects.
    /// </summary>
    internal void MirrorBoardPair(GameObject[] boards)
    {
        Transform front = boards[1].transform.parent;
        Transform back = boards[0].transform.parent;
        Vector3 pos = front.localPosition;
        pos.x = -pos.x;
        pos.z = -pos.z;
        back.localPosition = pos;
        back.localRotation = front.localRotation * Quaternion.Euler(0, 180, 0);
    }

    /// <summary>
    /// Depth-first search that also tests the root itself and returns the first transform whose
    /// name contains the substring.
    /// </summary>
    internal static Transform FindChildContaining(Transform root, string partialName, bool warn = true)
    {
        if (root.name.Contains(partialName))
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            // Recursive calls pass false so only the top-level call logs a warning when nothing is
            // found.
            Transform found = FindChildContaining(root.GetChild(i), partialName, false);
            if (found != null)
            {
                return found;
            }
        }

        if (warn)
        {
            Debug.LogWarningFormat("Didn't find partial name '{0}' in {1}\n", partialName, root.name);
        }

        return null;
    }

    internal float SavedAmbientIntensity;
    internal float SavedReflectionIntensity;

    /// <summary>
    /// Builds or rebuilds the crowd for the main court's stadium from m_SeatZone. With
    /// updateTextures set, existing seat data is cleared and both crowd roots are destroyed and
    /// recreated, which also discards the old zone objects.
    /// </summary>
    internal void BuildCrowd(bool updateTextures)
    {
        CCourt court = CGameTe.MainCourt;
        CStadium stadium = court.Stadium;
        var random = new RandomSource();
        // Seeded from the stadium, so the same seed yields the same pattern of active seats,
        // genders and models on every rebuild.
        random.Init(stadium.RandomSeed, 0x249248EDu, 0x333332F9u);

        int nb_seat_tot = 0;

        foreach (var zone in m_SeatZone)
        {
            nb_seat_tot += zone.m_Seat.Length;
        }

        // The seat array is reused when the seat count is unchanged, so existing Root objects
        // survive a rebuild without updateTextures.
        if (stadium.Seats == null || nb_seat_tot != stadium.Seats.Length)
        {
            stadium.Seats = new CStadium.Seat[nb_seat_tot];
        }
        else if (updateTextures)
        {
            for (int i = 0; i < stadium.Seats.Length; i++)
            {
                stadium.Seats[i].Clear();
            }
        }

        if (updateTextures && stadium.ExtraObjects != null)
        {
            // If we're updating the textures, we need to recompute the combined meshes --> need to recreate the crowd
            Destroy(stadium.ExtraObjects);
            stadium.ExtraObjects = null;
            Destroy(stadium.Props);
            stadium.Props = null;
        }

        if (stadium.ExtraObjects == null)
        {
            stadium.ExtraObjects = new GameObject("CrowdRoot");
            // Both roots copy this object's local transform, so crowd positions given in its local
            // space land in the right place.
            stadium.ExtraObjects.transform.localPosition = transform.localPosition;
            stadium.ExtraObjects.transform.localRotation = transform.localRotation;
            stadium.ExtraObjects.transform.localScale = transform.localScale;

            stadium.Props = new GameObject("CrowdRootStatic");
            stadium.Props.transform.localPosition = transform.localPosition;
            stadium.Props.transform.localRotation = transform.localRotation;
            stadium.Props.transform.localScale = transform.localScale;

            // Reset together with the roots, so every zone is recreated under the new static root.
            stadium.SeatZones = new CStadium.SeatZone[this.m_SeatZone.Length];
        }

        var crowd_transform = stadium.ExtraObjects.transform;
        var crowd_transform_static = stadium.Props.transform;

        // Outside indoor areas the layer is 0, the Default layer, applied to every crowd template
        // below.
        int seat_i = 0, layer_inDark = m_Type == AreaKind.Indoor ? LayerMask.NameToLayer("InDark") : 0;
        var macro_prof = ConfigStore.Clock;

        macro_prof.Reset();
        for (int gender = 0; gender < court.CourtObjectGrid.Length; gender++)
        {
            for (int ski = 0; ski < court.CourtObjectGrid[gender].Length; ski++)
            {
                for (int ageGroup = 0; ageGroup < court.CourtObjectGrid[gender][ski].Length; ageGroup++)
                {
                    for (int variant = 0; variant < court.CourtObjectGrid[gender][ski][ageGroup].Length; variant++)
                    {
                        var crowd = court.CourtObjectGrid[gender][ski][ageGroup][variant];
                        if (crowd != null)
                        {
                            ConfigStore.SetLayerRecursively(crowd.Instance.transform, layer_inDark);
                            // Templates whose second index is 0 are always active; the rest only
                            // once the stadium is ready.
                            crowd.SetActive(stadium.IsReady || ski == 0);
                        }
                    }
                }
            }
        }

        for (int seatZone_i = 0; seatZone_i < m_SeatZone.Length; seatZone_i++)
        {
            CSeatZone seatZone = this.m_SeatZone[seatZone_i];
            // The config value is a percentage scaled by ExtraScale: with ExtraScale 1 and
            // CrowdDensityNear set to 60, density is 0.6 and roughly 60% of seats are filled; a
            // missing key gives 100, or every seat.
            float density = stadium.ExtraScale * ConfigStore.Config.GetFloat("Stadium", seatZone.m_Level == 1 ? "CrowdDensityNear" : "CrowdDensityFar", 100) / 100;

            int level_index = 0;
            if (CStadium.UseSeatLod && seatZone.m_Level > 1)
            {
                level_index = 1;
            }

            CStadium.SeatZone goCrowd_seatZone;
            Transform go_seatZone;
            MeshRenderer mr;
            Mesh mesh;
            Material combinedMat = null;

            if (stadium.SeatZones[seatZone_i] == null)
            {
                goCrowd_seatZone = stadium.SeatZones[seatZone_i] = new CStadium.SeatZone(seatZone);
                go_seatZone = stadium.SeatZones[seatZone_i].Root.transform;
                go_seatZone.SetParent(crowd_transform_static, false);

                go_seatZone.localRotation = Quaternion.identity; // Force instance rotations to identity or else the combined mesh will be wrong

                // The zone root gets its own renderer and mesh, which receive the combined
                // clothing mesh built below.
                mr = goCrowd_seatZone.Root.AddComponent<MeshRenderer>();
                var mf = goCrowd_seatZone.Root.AddComponent<MeshFilter>();
                mesh = mf.mesh = new Mesh();

                if (m_Type == AreaKind.Indoor)
                {
                    stadium.SeatZones[seatZone_i].Root.layer = layer_inDark;
                }
            }
            else
            {
                goCrowd_seatZone = stadium.SeatZones[seatZone_i];
                go_seatZone = goCrowd_seatZone.Root.transform;

                mr = goCrowd_seatZone.Root.GetComponent<MeshRenderer>();
                mesh = goCrowd_seatZone.Root.GetComponent<MeshFilter>().mesh;

                // Recycle old crowd : destroy
                for (int i = go_seatZone.childCount - 1; i >= 0; i--)
                {
                    Object.DestroyImmediate(go_seatZone.GetChild(i).gameObject);
                }
            }

            for (int seat_index = 0; seat_index < seatZone.m_Seat.Length; seat_index++)
            {
                // Seats are shared with stadium.Seats through the running seat_i index, so each
                // zone's Seats entries are the same objects as a slice of that array.
                if (stadium.Seats[seat_i] == null) // Recycle old structures
                {
                    stadium.Seats[seat_i] = new CStadium.Seat();
                }

                CStadium.Seat crowdChar = goCrowd_seatZone.Seats[seat_index] = stadium.Seats[seat_i++];
                CStadiumDesc.CSeat seat = seatZone.m_Seat[seat_index];
                // All four random draws happen for every seat whether or not it ends up active, so
                // changing the density does not shift the gender or model drawn for other seats.
                float scale = random.Range(0.075f, 0.025f, 1f);

                crowdChar.Active = random.NextFloat() < density;
                // About 45% of drawn seats are female; the flag also selects the model grid's
                // third index through BoolIndex.
                crowdChar.Female = random.NextFloat() < 0.45f; // Gender
                crowdChar.Model = (byte)random.Range(CStadium.SeatZoneCount);
                crowdChar.Variant = (byte)random.Range(4);

                if (crowdChar.Active) // Is seat used by a character
                {
                    // The skeleton goes under the dynamic crowd root and is not rebuilt while Root
                    // is set, so only a fresh seat array or cleared seats produce new ones.
                    if (crowdChar.Root == null) // create the Skeleton skinned mesh once at startup - Gets recreated when changing skin
                    {
                        var rotation = Quaternion.Euler(0, seat.m_AngY, 0);

                        var go_Skel = Object.Instantiate(court.CourtObjectGrid[level_index][0][ConfigStore.BoolIndex(crowdChar.Female)][crowdChar.Model].Instance, crowd_transform);
                        crowdChar.Root = go_Skel.transform;
                        crowdChar.Root.localPosition = seat.m_Pos;
                        crowdChar.Root.localRotation = rotation;
                        crowdChar.Root.localScale = new Vector3(scale, scale, scale);
                        crowdChar.SkinRenderer = crowdChar.Root.GetComponentInChildren<SkinnedMeshRenderer>();
                        crowdChar.Attachments[0] = go_Skel.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");

                        // When the exact bone path is absent, both clavicles are searched by
                        // partial name instead, with a warning for each one missing.
                        if (crowdChar.Attachments[0] == null)
                        {
                            crowdChar.Attachments[0] = FindChildContaining(go_Skel.transform, "L Clavicle", true);
                            crowdChar.Attachments[1] = FindChildContaining(go_Skel.transform, "R Clavicle", true);
                        }
                        else
                        {
                            crowdChar.Attachments[1] = go_Skel.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
                        }
                    }

                    // Anchor is nulled at the end of each seat, so every active seat instantiates
                    // a new clothing object on every build; it goes under the zone root, to be
                    // merged and destroyed below.
                    if (crowdChar.Anchor == null)
                    {
                        var go_Clothes = Object.Instantiate(court.CourtObjectGrid[level_index][1][ConfigStore.BoolIndex(crowdChar.Female)][crowdChar.Model].Instance, go_seatZone);
                        var tx_Clothes = go_Clothes.transform;
                        crowdChar.Anchor = tx_Clothes;
                        tx_Clothes.localPosition = seat.m_Pos;
                        // Copies the skeleton's rotation and scale, which were set when the
                        // skeleton was created, so clothes and body line up.
                        tx_Clothes.localRotation = crowdChar.Root.localRotation;
                        tx_Clothes.localScale = crowdChar.Root.localScale;

                        if (combinedMat == null)
                        {
                            // The first clothing renderer's material becomes the combined mesh's
                            // only material, so all clothing in a zone is expected to share it.
                            combinedMat = mr.sharedMaterial = go_Clothes.GetComponent<Renderer>().sharedMaterial;
                        }
                    }
                }

                if (crowdChar.Root != null)
                {
                    // Only seats with a skeleton are touched; inactive ones are hidden, and active
                    // ones stay hidden until the stadium is ready.
                    crowdChar.SetVisible(crowdChar.Active && stadium.IsReady); // Do this AFTER init of everything
                }

                if (crowdChar.Anchor != null)
                {
                    crowdChar.Anchor.gameObject.SetActive(crowdChar.Active);
                    crowdChar.Anchor = null; // Force ondemand update upon 1st use
                }
            }

            macro_prof.Start(false);

            // Index 0 is skipped because it is taken to be the zone root's own filter, which
            // receives the result; inactive children are not returned.
            MeshFilter[] meshFilters = goCrowd_seatZone.Root.GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[meshFilters.Length - 1];
            int nb_vertex = 0;

            for (int i = 1; i < meshFilters.Length; i++)
            {
                nb_vertex += meshFilters[i].sharedMesh.vertexCount;
                combine[i - 1].mesh = meshFilters[i].sharedMesh;
                // World matrices are baked in, which is why the zone root's rotation was forced to
                // identity.
                combine[i - 1].transform = meshFilters[i].transform.localToWorldMatrix;
                // The source clothing objects are removed once their meshes are in the combine
                // list, leaving only the merged mesh to render.
                Object.Destroy(meshFilters[i].gameObject);
            }

            // Meshes with the default 16-bit index format cannot address 65536 or more vertices,
            // so the combined crowd may render incorrectly.
            if (nb_vertex >= 65536)
            {
                Debug.LogWarningFormat("Warning: Too many vertices when combining the crowd {0} = {1}\n", goCrowd_seatZone.Root.name, nb_vertex);
            }

            mesh.CombineMeshes(combine);
            mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

            // The clock is reset once and started and stopped around each zone's combine, so the
            // logged time sums the combine work of all zones.
            macro_prof.Stop();
            goCrowd_seatZone.Renderers = null;
        }

        Debug.LogFormat("\tTotal Crowd Combine Time = {0}ms\n", macro_prof.GetMillis());
        // Every seat of every zone must have been visited exactly once.
        CAssert.Check(seat_i == nb_seat_tot);
    }

    void OnDestroy()
    {
        if (m_Material != null)
        {
            // The material is a shared asset, so the loaded texture would otherwise stay
            // referenced after this object is gone.
            m_Material.SetTexture(MenuArtSet.TextureAlpha, null); // Flush reference
        }
    }

    /// <summary>
    /// Writes each board group only when its value differs from the cached one, so calling every
    /// frame costs little.
    /// </summary>
    internal void UpdateBoards(int serveSpeed, bool mph, string matchTime)
    {
        if (ServeSpeedBoards != null && serveSpeed != this.mInfoBoardSpeed)
        {
            // The "#" format gives no digits for zero, so 0 shows as three spaces, 87 as " 87" and
            // 125 as "125".
            string str = serveSpeed.ToString("#").PadLeft(3);
            mInfoBoardSpeed = serveSpeed;

            for (int i = 0; i < ServeSpeedBoards.Length; i++)
            {
                ServeSpeedBoards[i].text = str;
            }
        }

        if (SpeedUnitBoards != null && ConfigStore.BoolIndex(mph) != this.mInfoBoardUnit)
        {
            // The unit text comes from the prefabs loaded in Start, so Start must have run first.
            string str = mph ? Prefab_MphBoard.GetText(false) : Prefab_KphBoard.GetText(false);
            mInfoBoardUnit = ConfigStore.BoolIndex(mph);

            for (int i = 0; i < SpeedUnitBoards.Length; i++)
            {
                SpeedUnitBoards[i].text = str;
            }
        }

        if (MatchTimeBoards != null && matchTime != this.mInfoBoardTime)
        {
            this.mInfoBoardTime = matchTime;

            for (int i = 0; i < m_MatchTime.Length; i++)
            {
                MatchTimeBoards[i].text = matchTime;
            }
        }
    }

    /// <summary>
    /// Returns the judge's distance from z = 0, scaled by 100: a judge at z = -18.5 gives 1850, the
    /// same as the value used when no judge is set.
    /// </summary>
    internal float GetLineJudgeDepth(bool secondary = false)
    {
        if (m_LineJudge == null || m_LineJudge.Length == 0)
        {
            return 1850;
        }

        // The secondary request falls back to index 0 when only one judge exists.
        int index = (!secondary || m_LineJudge.Length < 2) ? 0 : 1;
        return Mathf.Abs(m_LineJudge[index].position.z) * 100;
    }

    /// <summary>
    /// Keeps the sign of x, scaled by 100; a missing judge or one within 1 unit of x = 0 yields
    /// -845, the value a judge at x = -8.45 would give.
    /// </summary>
    internal float GetLineJudgeX()
    {
        if (m_LineJudge == null || m_LineJudge.Length == 0 || Mathf.Abs(m_LineJudge[0].position.x) < 1)
        {
            return -845;
        }

        return m_LineJudge[0].position.x * 100;
    }

    [ContextMenu("Find All Seats")]
    void FindAllSeats()
    {
        if (m_SeatRoot == null)
        {
            Debug.LogError("Assign 'SeatRoot' 1st !");
            return;
        }

        int nb_zone = m_SeatRoot.transform.childCount;
        // Each direct child of m_SeatRoot becomes one zone, replacing any previous zones.
        m_SeatZone = ArrayUtil.Create<CSeatZone>(nb_zone, true);

        if (m_NbChairPerRow <= 0)
        {
            m_NbChairPerRow = 1;
        }

        Debug.LogFormat("Got {0} seat zones\n", nb_zone);

        for (int zone_i = 0; zone_i < nb_zone; zone_i++)
        {
            CSeatZone zone = m_SeatZone[zone_i];
            Transform zoneTx = m_SeatRoot.transform.GetChild(zone_i);
            zone.m_Root = zoneTx.gameObject;
            zone.m_Level = 1;

            // Smallest absolute world x and z over the zone's children, used to grade how far the
            // zone sits from the centre.
            float minX = 0;
            float minZ = 0;

            for (int i = 0; i < zoneTx.childCount; i++)
            {
                Transform child = zoneTx.GetChild(i);
                if (i == 0)
                {
                    minX = Mathf.Abs(child.position.x);
                    minZ = Mathf.Abs(child.position.z);
                }
                else
                {
                    minX = Mathf.Min(minX, Mathf.Abs(child.position.x));
                    minZ = Mathf.Min(minZ, Mathf.Abs(child.position.z));
                }
            }

            // Level grows by one per doubling of distance: minX 70 gives log2((70-10)/15) =
            // log2(4) = 2, so level 3; minX 40 gives level 2; minX 26 rounds log2(16/15) to 0 and
            // stays at level 1.
            if (minX > 25)
            {
                zone.m_Level = Mathf.Max(zone.m_Level, 1 + Mathf.RoundToInt(Mathf.Log((minX - 10) / 15, 2)));
            }

            // Same grading along z with a larger offset: minZ 80 gives log2(60/15) = 2 and level
            // 3; whichever axis gives the higher level wins.
            if (minZ > 35)
            {
                zone.m_Level = Mathf.Max(zone.m_Level, 1 + Mathf.RoundToInt(Mathf.Log((minZ - 20) / 15, 2)));
            }

            Debug.LogFormat("Zone-{0} [{1}] : {2} children ; Level {3}\n", zone_i, zoneTx.name, zoneTx.childCount, zone.m_Level);

            for (int pass = 0; pass < 2; pass++)
            {
                int seat_count = 0;

                for (int i = 0; i < zoneTx.childCount; i++)
                {
                    Transform child = zoneTx.GetChild(i);
                    string childName = child.name.ToLowerInvariant();
                    char kind = '\0';

                    // Names containing "seat" are single seats and are tested first, so they win
                    // over the chair-row rules.
                    if (childName.Contains("seat"))
                    {
                        kind = 'a';
                    }
                    else if (ConfigStore.StartsWithAt(childName, "plane", 0) || (PlaneSeatContains.Length > 0 && childName.Contains(PlaneSeatContains)) || ConfigStore.StartsWithAt(childName, "object", 0) || ConfigStore.StartsWithAt(childName, "first", 0))
                    {
                        // Chair-row objects whose mesh holds several chairs, counted by
                        // SeatMath.CountChairs.
                        kind = 'b';
                    }

                    // Unmatched and mesh-less children are skipped in both passes but warned about
                    // only once, in the first.
                    if (kind == '\0')
                    {
                        if (pass == 0)
                        {
                            Debug.LogWarningFormat("{0}->{1}-{2} isn't a seat ?!\n", zoneTx.name, i, child.name);
                        }
                        continue;
                    }

                    MeshFilter mf = child.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null)
                    {
                        if (pass == 0)
                        {
                            Debug.LogWarningFormat("{0}->{1}-{2} doesn't have a Mesh !\n", zoneTx.name, i, child.name);
                        }
                        continue;
                    }

                    if (pass == 0)
                    {
                        if (kind == 'b')
                        {
                            seat_count += SeatMath.CountChairs(child, mf.sharedMesh, m_NbChairPerRow);
                        }
                        else
                        {
                            seat_count++;
                        }
                        continue;
                    }

                    // The seat's forward direction is brought into this object's local space, the
                    // space the seat positions are stored in.
                    Vector3 forward = transform.InverseTransformDirection(child.TransformDirection(m_SeatForward));
                    // A forward with a large vertical part means the pivot is tipped over, so the
                    // alternate forward is used instead.
                    if (Mathf.Abs(forward.y) > 0.5f)
                    {
                        forward = transform.InverseTransformDirection(child.TransformDirection(m_SeatRotatedForward));
                    }

                    // Yaw in degrees measured from +z towards +x: a forward of (1, 0, 0) gives 90
                    // and the default (0, 0, -1) gives 180.
                    float angY = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;

                    if (kind == 'b')
                    {
                        angY += m_SeatB_RotY;
                        float rad = angY * Mathf.Deg2Rad;
                        // side is the horizontal right vector for the adjusted yaw, perpendicular
                        // to the forward built below.
                        Vector3 side = new Vector3(Mathf.Cos(rad), 0, -Mathf.Sin(rad));
                        Vector3 size = child.TransformVector(mf.sharedMesh.bounds.size);
                        size.y = 0;
                        // Horizontal diagonal of the row's world-space bounds, used as the row
                        // length.
                        float length = size.magnitude;
                        int nb_chair = SeatMath.CountChairs(child, mf.sharedMesh, m_NbChairPerRow);
                        Vector3 center = transform.InverseTransformPoint(child.TransformPoint(mf.sharedMesh.bounds.center));
                        // Divides by this object's x scale to turn the world length into local
                        // units, the space center and the seat positions use.
                        float spacing = length / (nb_chair * transform.localScale.x);
                        forward = new Vector3(Mathf.Sin(rad), 0, Mathf.Cos(rad));

                        for (int c = 0; c < nb_chair; c++)
                        {
                            CSeat seat = zone.m_Seat[seat_count++];
                            // Chairs are centred on the row: with 4 chairs the offsets are -1.5,
                            // -0.5, 0.5 and 1.5 spacings.
                            seat.m_Pos = center + side * (c - nb_chair * 0.5f + 0.5f) * spacing;
                            seat.m_AngY = angY;
                            seat.m_Pos = seat.m_Pos + forward * m_PlaneSeatDelta.z;
                            seat.m_Pos.y += m_PlaneSeatDelta.y;
                        }
                    }
                    else
                    {
                        CSeat seat = zone.m_Seat[seat_count++];
                        // Normalized because the local forward can carry scale, so the 0.15 offset
                        // below stays a fixed distance.
                        forward.Normalize();
                        seat.m_Pos = transform.InverseTransformPoint(child.TransformPoint(mf.sharedMesh.bounds.center));
                        seat.m_AngY = angY;
                        // Moves the seat point 0.15 back against its facing and 0.02 down from the
                        // mesh centre.
                        seat.m_Pos -= forward * 0.15f;
                        seat.m_Pos.y -= 0.02f;
                    }
                }

                if (pass == 0)
                {
                    zone.m_Seat = ArrayUtil.Create<CSeat>(seat_count, true);
                    Debug.LogFormat("Zone-{0}: {1} seats\n", zone_i, seat_count);
                }
                else
                {
                    // The second pass must land on exactly the count allocated by the first.
                    CAssert.Check(seat_count == zone.m_Seat.Length);
                }
            }
        }

        PrintInfo();
    }

    [ContextMenu("Print Info")]
    void PrintInfo()
    {
        // Each zone is expected to have its m_Seat array, as FindAllSeats leaves it.
        if (m_SeatZone != null)
        {
            int nb_seat = 0;
            for (int i = 0; i < m_SeatZone.Length; i++)
            {
                nb_seat += m_SeatZone[i].m_Seat.Length;
            }

            Debug.LogFormat("{0} Seat Zones, with a total of {1} seats\n", m_SeatZone.Length, nb_seat);
            return;
        }

        Debug.Log("Seat Zones not computed. Run 'Find All Seats'.\n");
    }
}
