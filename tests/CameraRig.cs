using System;
using Cinemachine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The camera rig that a level scene holds, for the tests that load a level: the flat-screen camera
    /// with its brain and listener, the motor template the manager copies, the free look with its hint and
    /// look-around controllers, and the tracking target. The caller's own way of making scene objects makes the
    /// rig and the template; the rig's children are made inside it.
    /// </summary>
    public class CameraRig
    {
        public GameObject Rig;
        public CameraManager Manager;
        public Camera Camera;
        public GameObject Listener;
        public FramingCamera Template;
        public CinemachineFreeLook FreeLook;
        public DefaultFreeLookCameraModifier Modifier;
        public CameraTrackingTargetPositioner Target;
        public CameraHint ResetHint;

        public static CameraRig Build(Func<string, GameObject> add)
        {
            var r = new CameraRig();
            r.Rig = add("CameraRig");
            r.Manager = r.Rig.AddComponent<CameraManager>();
            GameObject Child(string n) { var c = new GameObject(n); c.transform.SetParent(r.Rig.transform, false); return c; }
            var flat = Child("FlatScreenCamera");
            flat.tag = "MainCamera";
            r.Camera = flat.AddComponent<Camera>();
            r.Listener = Child("FlatScreenListener");
            r.Listener.AddComponent<AkAudioListener>();

            r.Template = add("FlatScreenMotor").AddComponent<FramingCamera>();
            r.Template.enabled = false;
            r.Template.CameraTransform = flat.transform;
            Fields.Set(r.Template, "_orbitBone", new GameObject("OrbitBone"));
            var animation = r.Template.gameObject.AddComponent<Animation>();
            foreach (var clip in new[] { "PitchUp", "HeadLookVertical", "ScreenShake" }) animation.AddClip(new AnimationClip { length = 1f }, clip);
            Fields.Set(r.Template, "_cameraAnimation", animation);
            var idle = ScriptableObject.CreateInstance<CameraHint>();
            Fields.Set(r.Template, "_levelStartIdleCameraHint", idle);
            Fields.Set(r.Template, "_idleCameraHint", idle);
            // Awake before the manager copies it onto the rig.
            r.Template.gameObject.SetActive(true);

            var freeLookObject = Child("FreeLook");
            r.FreeLook = freeLookObject.AddComponent<CinemachineFreeLook>();
            freeLookObject.AddComponent<CinemachineCollider>();
            r.Modifier = freeLookObject.AddComponent<DefaultFreeLookCameraModifier>();
            Fields.Set(r.Modifier, "_freeLook", r.FreeLook);
            Fields.Set(r.Modifier, "_cameraHintController", freeLookObject.AddComponent<CameraHintController>());
            Fields.Set(r.Modifier, "_lookAroundController", freeLookObject.AddComponent<LookAroundController>());
            Fields.Set(r.Modifier, "_fovCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            Fields.Set(r.Modifier, "_orbitHeightMultiplier", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            var targetObject = Child("TrackingTarget");
            targetObject.AddComponent<SphereCollider>().isTrigger = true;
            r.Target = targetObject.AddComponent<CameraTrackingTargetPositioner>();
            r.ResetHint = ScriptableObject.CreateInstance<CameraHint>();
            Fields.Set(r.Target, "_positiveResetHint", r.ResetHint);
            Fields.Set(r.Target, "_cameraHintJumpViolatingTopScreenSpace", r.ResetHint);
            r.FreeLook.Follow = r.FreeLook.LookAt = r.Target.transform;

            Fields.Set(r.Manager, "_vrCamera", Child("VRCamera"));
            Fields.Set(r.Manager, "_flatScreenCamera", flat);
            Fields.Set(r.Manager, "_flatScreenListener", r.Listener);
            Fields.Set(r.Manager, "_flatScreenCameraMotor", r.Template);
            r.Manager.CinemachineBrain = flat.AddComponent<CinemachineBrain>();
            r.Manager.TrackingTarget = r.Target;
            r.Manager.CinemachineFreeLook = r.FreeLook;
            r.Manager.FreeLookCameraModifier = r.Modifier;
            r.Manager.DefaultFlatScreenCameraSettings = ScriptableObject.CreateInstance<FlatScreenCameraSettings>();
            return r;
        }

        /// <summary>The HUD camera of the rig, as hubs and levels with a HUD hold it.</summary>
        public GameObject AddHudCamera(params Type[] components)
        {
            var hud = new GameObject("HudCamera");
            hud.transform.SetParent(Rig.transform, false);
            foreach (var type in components) hud.AddComponent(type);
            Fields.Set(Manager, "_hudCamera", hud);
            return hud;
        }
    }
}
