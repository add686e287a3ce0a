/*
 * Animation event targets that set the player's intro flags: OnIntroPause sets inIntroPause and
 * OnIntroFinish clears inIntro, skipping the change when no Player.instance exists.
 */
using UnityEngine;

public class CameraAnimationHelper : MonoBehaviour
{
    public void OnIntroPause()
    {
        if (Player.instance == null)
        {
            Debug.LogError("Player null!");
            return;
        }

        Player.instance.inIntroPause = true;
        Debug.Log("paused");
    }

    public void OnIntroFinish()
    {
        if (Player.instance == null)
        {
            return;
        }

        Player.instance.inIntro = false;
        Debug.Log("intro finisehd");
    }
}
