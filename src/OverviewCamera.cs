/*
 * Wraps a Unity camera and drives it from CameraOffset and Euler angles in radians. Update
 * converts the zoom to a field of view and passes the pose, scaled by 0.01, to the interpolating
 * base class. During an overview transition it blends from a saved pose, and it can add a lens
 * shift to the projection. BeginOverview captures the starting pose and clip planes for that
 * transition, while StoreView, RestoreView and SaveAndApplyPose keep copies of the view values.
 * Ambient occlusion and antialiasing come either from the arguments or from the Display config
 * section.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

internal class OverviewCamera : CInterpolableObject3D {
    internal Camera ViewCamera;
    internal Vector3 CameraOffset;
    internal Vector3 CameraEulerRadians;
    internal Vector3 SavedLocalPosition;
    internal Quaternion SavedLocalRotation;
    internal float Aspect {
        get {
            return ViewCamera.aspect;
        }
    }
    internal float[] Samples = new float[2];
    internal float[] PreviousSamples = new float[2];
    /// <summary>
    /// Must run before anything that uses ViewCamera or Transform; PostProcessLayer is null when
    /// the camera has no such component.
    /// </summary>
    internal void Attach(Camera camera) {
        ViewCamera = camera;
        Instance = ViewCamera.gameObject;
        Transform = ViewCamera.transform;
        PostProcessLayer = camera.GetComponent<PostProcessLayer>();
    }
    internal void ApplyDefaults() {
        ApplyAmbientOcclusion(AmbientOcclusionSetting.Default);
        ApplyAntialiasing(AntialiasingSetting.Default);
    }
    internal enum AmbientOcclusionSetting {
        Default = -1,
        Off,
        On
    }
    /// <summary>
    /// Default reads Display/AmbientOcclusion, which defaults to true. Nothing changes unless
    /// PostProcessProfile is set and holds AmbientOcclusion settings.
    /// </summary>
    internal void ApplyAmbientOcclusion(AmbientOcclusionSetting setting = AmbientOcclusionSetting.Default) {
        bool enabled;
        if (setting == AmbientOcclusionSetting.Default) {
            enabled = ConfigStore.Config.ena("Display", "AmbientOcclusion", true);
        } else {
            enabled = setting == AmbientOcclusionSetting.On;
        }
        AmbientOcclusion settings;
        if (PostProcessProfile != null && PostProcessProfile.TryGetSettings(out settings)) {
            settings.active = enabled;
        }
    }
    internal enum AntialiasingSetting {
        Default = -1,
        None,
        Fxaa,
        Smaa
    }
    /// <summary>
    /// Default reads Display/FSAA as an int, with Fxaa (1) as the fallback. Any value other than 1
    /// or 2 gives no antialiasing.
    /// </summary>
    internal void ApplyAntialiasing(AntialiasingSetting setting = AntialiasingSetting.Default) {
        if (PostProcessLayer != null) {
            if (setting == AntialiasingSetting.Default) {
                setting = (AntialiasingSetting)ConfigStore.Config.enb("Display", "FSAA", (int)AntialiasingSetting.Fxaa, true);
            }
            PostProcessLayer.antialiasingMode = ((setting == AntialiasingSetting.Smaa) ? PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing : (setting == AntialiasingSetting.Fxaa) ? PostProcessLayer.Antialiasing.FastApproximateAntialiasing : PostProcessLayer.Antialiasing.None);
        }
    }
    /// <summary>
    /// Converts radians to degrees with 57.29578 (180/pi), negating X and Y and keeping Z.
    /// </summary>
    internal Quaternion GetRotation() {
        return Quaternion.Euler(-CameraEulerRadians.x * 57.29578f, -CameraEulerRadians.y * 57.29578f, CameraEulerRadians.z * 57.29578f);
    }
    internal float[] Velocities = new float[2];
    internal float[] PreviousVelocities = new float[2];
    /// <summary>
    /// Sets the current pose as the interpolation start and copies the shifts and zoom into the
    /// fields that Update blends from.
    /// </summary>
    internal void SaveAndApplyPose() {
        SetStart(CameraOffset * 0.01f, GetRotation());
        StoredEulerRadians = CameraEulerRadians;
        StoredShiftX = ShiftX;
        StoredShiftY = ShiftY;
        PreviousZoom = Zoom;
    }
    internal float SensorScale;
    internal float DefaultZoom = 0.8f;
    internal float DefaultHeight = 1.75f;
    internal float Tilt = 0;
    internal float BaseDistance;
    internal float MinDistance;
    internal float MaxDistance;
    internal float ZoomStep;
    internal float TransitionWeight = 1;
    internal float SavedFieldOfView;
    internal float SavedNearClip;
    internal Sign2 Smoother = new Sign2();
    internal float DefaultNearClip;
    internal float SavedFarClip;
    internal float DefaultFarClip;
    /// <summary>
    /// Updates at full blend first, then records the default clip planes on the first call, where a
    /// DefaultNearClip of 0 means "not yet recorded". It saves the current pose, field of view and
    /// clips as the transition start. A TransitionWeight of 0 starts an animated transition, and 1
    /// skips it.
    /// </summary>
    internal void BeginOverview(bool animate = false) {
        Update(1f, true);
        if (DefaultNearClip==0) {
            DefaultNearClip = ViewCamera.nearClipPlane;
            DefaultFarClip = ViewCamera.farClipPlane;
        }
        TransitionWeight = (animate || Localizer.hze) ? 0 : 1;
        SavedLocalPosition = Transform.localPosition;
        SavedLocalRotation = Transform.localRotation;
        SavedFieldOfView = ViewCamera.fieldOfView;
        SavedNearClip = ViewCamera.nearClipPlane;
        SavedFarClip = ViewCamera.farClipPlane;
    }
    /// <summary>
    /// A weight below 0.5 means a transition is in progress.
    /// </summary>
    internal bool IsTransitioning() {
        return TransitionWeight < 0.5f;
    }
    internal CameraPreset CameraPreset = CameraPreset.jd;
    internal PostProcessProfile PostProcessProfile;
    internal PostProcessLayer PostProcessLayer;
    internal bool IsOverridingProjection;
    internal float Zoom = 1f;
    internal float ShiftX;
    internal float ShiftY;
    internal Vector3 StoredEulerRadians;
    internal float PreviousZoom = 1f;
    internal float StoredShiftX;
    internal float StoredShiftY;
    private const float TransitionDuration = 0.5f;
    internal Vector3 StoredOffset;
    internal Vector3 StoredRotation;
    internal float StoredZoom;
    internal float PreviousShiftX;
    internal float PreviousShiftY;
    internal void StoreView() {
        StoredOffset = CameraOffset;
        StoredRotation = CameraEulerRadians;
        PreviousShiftX = ShiftX;
        PreviousShiftY = ShiftY;
        StoredZoom = Zoom;
    }
    internal void RestoreView() {
        CameraOffset = StoredOffset;
        CameraEulerRadians = StoredRotation;
        ShiftX = PreviousShiftX;
        ShiftY = PreviousShiftY;
        Zoom = StoredZoom;
    }
    internal void Update(float blend = 1f, bool animate = true) {
        // The field of view in degrees is 2*atan(0.5/(SensorScale*zoom)), where 114.59156 is
        // 360/pi. For example, SensorScale 1 and zoom 0.5 give 90 degrees.
        ViewCamera.fieldOfView = 114.59156f * Mathf.Atan(0.5f / (SensorScale * Mathf.Lerp(PreviousZoom, Zoom, blend)));
        SetTarget(CameraOffset * 0.01f, GetRotation());
        Interpolate(blend, 1f);
        if (IsTransitioning() && animate) {
            // The weight grows by the frame time, capped at 0.03, so going from 0 to 0.5 takes
            // about 30 calls at 60 fps. The blend factor is (weight/0.5)^0.75.
            TransitionWeight += Mathf.Min(0.03f, Time.unscaledDeltaTime);
            if (IsTransitioning()) {
                float t = Mathf.Pow(TransitionWeight / 0.5f, 0.75f);
                Transform.localPosition = Vector3.Lerp(SavedLocalPosition, Transform.localPosition, t);
                Transform.localRotation = Quaternion.Lerp(SavedLocalRotation, Transform.localRotation, t);
                ViewCamera.fieldOfView = Mathf.Lerp(SavedFieldOfView, ViewCamera.fieldOfView, t);
                ViewCamera.nearClipPlane = Mathf.Lerp(SavedNearClip, DefaultNearClip, t);
                ViewCamera.farClipPlane = Mathf.Lerp(SavedFarClip, DefaultFarClip, t);
            } else {
                ViewCamera.nearClipPlane = DefaultNearClip;
                ViewCamera.farClipPlane = DefaultFarClip;
            }
        }
        // The lens shift goes into the projection matrix entries m02 and m12 (with Y negated), and
        // the aspect is widened by 1+|ShiftX|.
        if (IsOverridingProjection) {
            float shiftX = Mathf.Lerp(StoredShiftX, ShiftX, blend);
            float shiftY = Mathf.Lerp(StoredShiftY, ShiftY, blend);
            ViewCamera.ResetAspect();
            ViewCamera.ResetProjectionMatrix();
            Matrix4x4 projection = ViewCamera.projectionMatrix;
            projection.m02 = shiftX;
            projection.m12 = -shiftY;
            ViewCamera.projectionMatrix = projection;
            ViewCamera.aspect *= 1f + Mathf.Abs(ShiftX);
        }
    }
    /// <summary>
    /// Maps viewport x and y from 0..1 to -1..1, so 0.75 becomes 0.5; z stays as Unity returns it.
    /// </summary>
    internal Vector3 WorldToViewport(Vector3 position) {
        Vector3 point = ViewCamera.WorldToViewportPoint(CObject3D.ToUnityPosition(position));
        point.x = 2f * point.x - 1f;
        point.y = 2f * point.y - 1f;
        return point;
    }
    /// <summary>
    /// Outside brw mode, a screen wider than the scaled aspect by more than 0.01 is pillarboxed.
    /// For example, an aspect of 2.0 against 1.7777 gives a crop of about 0.111, so the rect moves
    /// right by about 0.056 and loses about 0.111 of its width.
    /// </summary>
    internal void ApplyStadiumFraming(CStadium stadium) {
        ViewCamera.ResetAspect();
        ViewCamera.ResetProjectionMatrix();
        IsOverridingProjection = stadium.Mode4 != MatchType.brw;
        if (IsOverridingProjection && this.Aspect > stadium.GetScaledAspect() + 0.01f) {
            Rect rect = ViewCamera.rect;
            float crop = (this.Aspect - stadium.GetScaledAspect()) / this.Aspect;
            rect.x += crop * 0.5f;
            rect.width -= crop;
            ViewCamera.rect = rect;
            stadium.AspectCropped = true;
        }
        if (IsOverridingProjection) {
            // During a transition, the saved start position is kept no higher than the target
            // height and no farther out in |z| than the target, both scaled by 0.01.
            if (IsTransitioning()) {
                SavedLocalPosition.y = Mathf.Min(CameraOffset.y * 0.01f, SavedLocalPosition.y);
                if (Mathf.Abs(SavedLocalPosition.z) > Mathf.Abs(CameraOffset.z * 0.01f)) {
                    SavedLocalPosition.z = CameraOffset.z * 0.01f;
                }
            }
        }
    }
}
