/*
 * Switches the scene between the view of its own camera (m_CamCenter) and the main court view, and
 * writes equipment state to a config section. Start registers the component, measures the camera's
 * field of view once and calls Set. Set and RestoreDefaults form a pair that toggle the main
 * camera, audio listener, shadow distance, active objects and skybox in opposite directions. Set
 * records the quality level and shadow distance that RestoreDefaults later puts back, and
 * RestoreDefaults stores the skybox that the next Set restores.
 */
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


using Type = System.Type;
using MethodInfo = System.Reflection.MethodInfo;
using BindingFlags = System.Reflection.BindingFlags;
using StructLayoutAttribute = System.Runtime.InteropServices.StructLayoutAttribute;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using CharSet = System.Runtime.InteropServices.CharSet;
using MethodImpl = System.Runtime.CompilerServices.MethodImplAttribute;
using MethodImplOptions = System.Runtime.CompilerServices.MethodImplOptions;

using BSerializable = System.SerializableAttribute;

#pragma warning disable


public class StadiumCourtSwitch : CStadiumDesc
{
    public Material m_SkyboxMaterialFor2dCourt;
    public CEquipement[] m_Equipment;
    Camera m_CamCenter;
    float m_ShadowDistance;
    float m_OrthoAt1; // ortho dimensions regardless of FOV
    int m_DefaultQuality;
    Material m_SkyboxBackup;
    void Start()
    {
        // The chained assignment makes this component both the stadium's Desc and
        // CGame.GameOptions; OnDestroy clears only the latter.
        CGameTe.MainCourt.Stadium.Desc = CGame.GameOptions = this;
        CGameTe.MainCourt.ApplyShadowQuality(-1);

        m_CamCenter = m_Extra.GetComponentInChildren<Camera>();
        // m_OrthoAt1 is the distance at which the vertical view is one unit tall, 0.5 /
        // tan(fov/2); a 60° FOV gives tan 30° ≈ 0.577, so about 0.866. It must come from the
        // starting FOV, because FitCamera overwrites that FOV later.
        m_OrthoAt1 = 0.5f / Mathf.Tan(m_CamCenter.fieldOfView * 0.5f * Mathf.Deg2Rad);
        #region auto populate
        // The EquipmentMarker component is added disabled on every equipment object that has an On object.
        for (int i = 0; i < m_Equipment.Length; i++)
        {
            var eController = m_Equipment[i];
            if (eController.m_On != null)
            {
                ((Behaviour)eController.m_On.AddComponent<EquipmentMarker>()).enabled = false;
            }
        }
        #endregion auto populate

        Set();
    }

    void OnDestroy()
    {
        // The check stops a destroyed instance from clearing a newer component that has since
        // taken its place.
        if (CGame.GameOptions == this)
        {
            CGame.GameOptions = null;
        }
    }

    internal void Set()
    {
        CGameTe.ClearOverlay( false );
        // Both values are captured before shadowDistance is overwritten below; RestoreDefaults
        // uses them to undo the change.
        m_DefaultQuality = QualitySettings.GetQualityLevel();

        m_ShadowDistance = QualitySettings.shadowDistance;

        ((Behaviour)CGameTe.MainCamera.ViewCamera).enabled = ((Behaviour)CGameTe.GameAudioListener).enabled = false;
        QualitySettings.shadowDistance = 1000; // by default use as a lot shadow as possible
        var postProcessLayer = m_CamCenter.GetComponent<PostProcessLayer>();
        // The antialiasing mode is copied only when both cameras have a PostProcessLayer;
        // otherwise only a warning is logged.
        if (postProcessLayer != null && CGameTe.MainCamera.PostProcessLayer != null)
        {
            postProcessLayer.antialiasingMode = CGameTe.MainCamera.PostProcessLayer.antialiasingMode;
        }
        else
        {
            Debug.LogWarning("No PostProcessLayer on CoachCenter Camera and/or on Main Camera");
        }

        base.gameObject.SetActive( true );
        m_Extra.SetActive(true);

        CGameTe.MainCourt.ApplyVisibility(-1, true);

        Localizer.hze = false;

        GameSettings.m_Initializing = GameSettings.GeLevel.c_False;
        
        ApplyEquipmentState();
        FitCamera();


        // m_SkyboxBackup is only filled by RestoreDefaults, so on the first Set nothing is
        // restored; the environment lighting is refreshed in either case.
        if (m_SkyboxBackup != null )
        {
            RenderSettings.skybox = m_SkyboxBackup;
        }
        DynamicGI.UpdateEnvironment();
    }

    internal void RestoreDefaults()
    {
        CGameTe.ClearOverlay( true );

        ((Behaviour)CGameTe.MainCamera.ViewCamera).enabled = ((Behaviour)CGameTe.GameAudioListener).enabled = true;

        // The saved distance is put back only if the quality level is unchanged since Set; after a
        // level change, the new level's value is kept.
        if (QualitySettings.GetQualityLevel() == m_DefaultQuality) QualitySettings.shadowDistance = m_ShadowDistance;

        base.gameObject.SetActive(false);
        m_Extra.SetActive(false);

        CGameTe.MainCourt.ApplyVisibility(-111, true);

        if (m_SkyboxMaterialFor2dCourt != null)
        {
            // The current skybox is backed up before the swap, so the next Set can bring it back.
            m_SkyboxBackup = RenderSettings.skybox;
            RenderSettings.skybox = m_SkyboxMaterialFor2dCourt;
            DynamicGI.UpdateEnvironment();
        }
    }

    internal void ApplyEquipmentState()
    {
        // Teams[0] is read on every call, so the result follows whichever team is first now. An
        // entry is on when that team HasSkill its m_Type, and m_On and m_Off are set opposite each
        // other, each skipped when null.
        CoachState court = CGame.WorldTour.Teams[0];
        for (int i = 0; i < m_Equipment.Length; i++)
        {
            var eController = m_Equipment[i];
            bool eEnabled = court.HasSkill(eController.m_Type);
            #region objects
            if (eController.m_On != null)
            {
                eController.m_On.SetActive(eEnabled);
            }
            if (eController.m_Off != null)
            {
                eController.m_Off.SetActive(!eEnabled);
            }
            #endregion objects
        }
    }

    internal void FitCamera()
    {
        // Scales m_OrthoAt1 down in proportion when the screen is narrower than 16:9 and leaves it
        // unchanged otherwise; at 4:3 the factor is 1.333 / 1.778 = 0.75.
        var aspectAdapt = m_OrthoAt1 * Mathf.Min(1, m_CamCenter.aspect / (16f / 9f)); // adjust larger if the camera aspect is tighter than the designers e expect (16:9)
        // 114.59156 equals 2 × 180/π, so this computes 2·atan(0.5/d) in degrees, the inverse of
        // the m_OrthoAt1 formula. With d = 0.866 at 16:9 it returns 60°; at 4:3 d is 0.65 and the
        // FOV widens to about 75°.
        m_CamCenter.fieldOfView = 114.59156f * Mathf.Atan(.5f / aspectAdapt);
    }

    internal void SaveEquipment(IniFile.CSection a)
    {
        CoachState court = CGame.WorldTour.Teams[0];
        for (int i = 0; i < m_Equipment.Length; i++)
        {
            var eController = m_Equipment[i];
            bool eEnabled = court.HasSkill(eController.m_Type);
            // Keys come from the numeric skill value: type 3 gives Equipment3, Equipment3_x,
            // Equipment3_y and Equipment3_Req.
            string eTag = "Equipment" + ((int)eController.m_Type).ToString();

            a.emi(eTag, eEnabled, ConfigStore.Config);
            // Entries without an On object have no screen position, so only _x and _y are skipped.
            if (eController.m_On != null)
            {
                // The position is taken through m_CamCenter, so it depends on the FOV that
                // FitCamera last set.
                Vector3 screen = RectUtil.WorldToMenu( eController.m_On.transform.position, m_CamCenter );
                a.emh(eTag + "_x", screen.x, ConfigStore.Config);
                a.emh(eTag + "_y", screen.y, ConfigStore.Config);
            }
            a.emh(eTag + "_Req", (int)eController.m_Require, ConfigStore.Config);
        }
    }
    [ContextMenu("Populate Equipment List")]
    void PopulateEquipmentList()
    {
        // Grows or creates the list to 21 entries and creates only the new tail slots, with m_Type
        // equal to their index, so existing entries keep their objects. A longer array is cut to
        // 21 by Resize, and start then exceeds the length, so no new entries are made.
        int start;
        if (m_Equipment == null)
        {
            start = 0;
            m_Equipment = new CEquipement[21];
        }
        else
        {
            start = m_Equipment.Length;
            if (m_Equipment.Length != 21) System.Array.Resize(ref m_Equipment, 21);
        }
        for (int i = start; i < m_Equipment.Length; i++)
        {
            m_Equipment[i] = new CEquipement { m_Type = (CoachSkill)i };
        }

        // Every entry, old or new, has m_Require reset to CoachSkill.oz.
        for (int i = 0; i < m_Equipment.Length; i++) { m_Equipment[i].m_Require = CoachSkill.oz; }
    }

    [System.SerializableAttribute]
    public class CEquipement
    {
        public CoachSkill m_Type;
        public CoachSkill m_Require;
        public GameObject m_On;
        public GameObject m_Off;
    }

}
