/*
 * Plays a wave animation on a flag when EffectsManager asks. The flag joins the manager in Start
 * and leaves it in OnDestroy; all flags share trigger hashes that are computed once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagsEffect : MonoBehaviour
{
    /// <summary>
    /// TriggerEffect ignores any direction that has no entry here.
    /// </summary>
    static  Dictionary<FlagAnimation, int> AnimDict = new Dictionary<FlagAnimation, int>()
    {
        { FlagAnimation.Forward, Animator.StringToHash("WaveForward") },
        { FlagAnimation.Backward, Animator.StringToHash( "WaveBackward" ) },
    };
    public Animator Anim;
    
    void Start() {
        // If no manager exists at Start, this flag is never registered.
        EffectsManager.Instance?.RegisterFlagsEffect(this);
    }

    private void OnDestroy() {
        EffectsManager.Instance?.UnregisterFlagsEffect(this);
    }

    public void TriggerEffect(FlagAnimation animation)
    {
        if(Anim && AnimDict.ContainsKey(animation))
        {
            Anim.SetTrigger(AnimDict[animation]);
        }
    }
}
