/*
 * Drives speed-dependent effects each frame from the player's rigidbody velocity: rear wheel
 * particle speed, arc and emission, the rear wheel trail, and wind-gust flag animations.
 * FlagsEffect components add and remove themselves through the static Instance, so this Awake must
 * run before their Start for them to be listed. Post-processing overrides are looked up from the
 * volume profile in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Pairs a flag with whether the player is still inside its range, so each gust fires once per
/// approach.
/// </summary>
class FlagsEffectWrapper {
    public FlagsEffect Effect;
    public bool IsTriggered;
}

public class EffectsManager : MonoBehaviour {
    List<FlagsEffectWrapper> Flags = new List<FlagsEffectWrapper>();
    
    public Player PlayerCtrl;
    public Camera[] Cams;
    public Volume Effects;
    public ParticleSystem RearWheelParticles;
    public TrailRenderer ReadWheelTrail;
    public AnimationCurve SpeedXFocalLength;
    public AnimationCurve SpeedXFOV;
    public AnimationCurve SpeedXParticleSpeed;
    public AnimationCurve SpeedXParticleAngle;
    public static EffectsManager Instance;

    private DepthOfField dof;
    private ChromaticAberration chroma;
    private MotionBlur blur;
    private Bloom bloom;

    /// <summary>
    /// A second manager logs an error but still replaces the first as Instance.
    /// </summary>
    void Awake() {
        if (Instance != null) {
            Debug.LogError("Multiple EffectsManager instances!!");
        }

        Instance = this;
    }

    private void OnDestroy() {
        if( Instance == null ) {
            Debug.LogError("Order of operations issue!");
        } else {
            Instance = null;
        }
    }

    private void Start() {
        // TryGet leaves a field null when the profile has no such override.
        Effects.profile.TryGet(out dof);
        Effects.profile.TryGet(out chroma);
        Effects.profile.TryGet(out blur);
        Effects.profile.TryGet(out bloom);
    }

    void Update() {
        var velMag = PlayerCtrl.Body.linearVelocity.magnitude;

        var _main = RearWheelParticles.main;
        var emission = RearWheelParticles.emission;
        var shapeModule = RearWheelParticles.shape;
        var velocityOverTimeModule = RearWheelParticles.velocityOverLifetime;

        // Particle vertical speed and spray arc come from curves keyed by the current speed
        // magnitude.
        velocityOverTimeModule.y = SpeedXParticleSpeed.Evaluate(velMag);

        // Particles emit only while the rear wheel is grounded and the player hasn't fallen over.
        emission.enabled = PlayerCtrl.IsRearOnGround && !PlayerCtrl.IsFallenOver;
        shapeModule.arc = SpeedXParticleAngle.Evaluate(velMag);

        // wind gusts
        foreach (var effect in Flags) {
            var effectPos = new Vector2(effect.Effect.transform.position.x, effect.Effect.transform.position.z);
            var playerPos = new Vector2(PlayerCtrl.Body.transform.position.x, PlayerCtrl.Body.transform.position.z);
            var dist = Vector2.Distance(effectPos, playerPos);

            var playerVel = PlayerCtrl.Body.linearVelocity.magnitude;

            // Range grows with speed: the gust fires when horizontal distance is at most the
            // speed, about one second of travel. At speed 20, a flag 15 units away fires, and it
            // rearms only once distance exceeds the speed again.
            if (dist <= playerVel && !effect.IsTriggered) {
                effect.IsTriggered = true;
                // The player's position on the flag's local Y axis picks the direction: negative
                // plays Forward, otherwise Backward.
                bool side = effect.Effect.transform.InverseTransformPoint(PlayerCtrl.Body.transform.position).y < 0;
                effect.Effect.TriggerEffect(side ? FlagAnimation.Forward : FlagAnimation.Backward);
            } else if (dist > playerVel) {
                effect.IsTriggered = false;
            }
        }

        // The trail is optional. When set, it follows ground contact alone, without the
        // fallen-over check used for particles.
        if(ReadWheelTrail) {
            ReadWheelTrail.emitting = PlayerCtrl.IsRearOnGround;
        }
    }

    private void LateUpdate() {
    }

    public void RegisterFlagsEffect(FlagsEffect effect) {
        var wrapper = new FlagsEffectWrapper();
        wrapper.Effect = effect;
        // Starts untriggered, so a flag already in range fires on its first checked frame.
        wrapper.IsTriggered = false;
        Flags.Add( wrapper );
    }

    public void UnregisterFlagsEffect(FlagsEffect effect) {
        Flags.RemoveAll( f => f.Effect == effect );
    }
}
