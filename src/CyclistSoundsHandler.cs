/*
 * Keeps one cyclist's sound cues from repeating or running when they shouldn't. PlayGateSounds and
 * PlaySoundForPassingSummitByPlayer start summit cues, and each cue sets its own flag. Update
 * counts that flag's timer down from 4 and clears the flag when it runs out, so the same cue is
 * ignored for about four seconds. The heartbeat cue is handled only in Update, which starts and
 * stops it from the camera-followed cyclist's heartbeat and finish state. Update must run every
 * frame for the timers to advance, and Reset returns every flag and timer to its starting value.
 */
using UnityEngine;

public class CyclistSoundsHandler
{
    /// <summary>
    /// Seconds left before the generic summit cue can fire again. All three timers start at 4 and
    /// go back to 4 when they run out or when their cue is triggered.
    /// </summary>
    private float genericSummitSoundTimer = 4f;
    private float playerSpecificSummitSound1Timer = 4f;
    private float playerSpecificSummitSound2Timer = 4f;

    // state
    private bool isHeartbeatSoundPlaying;
    /// <summary>
    /// While one of these flags is true, the matching trigger method ignores new requests for that
    /// cue.
    /// </summary>
    private bool isGenericSummitSoundPlaying;
    private bool isPlayerSpecificSummitSound1Playing;
    private bool isPlayerSpecificSummitSound2Playing;

    // other attributes
    private Cyclist cyclist;

    /// <summary>
    /// Stores the cyclist whose heartbeat, finish state and camera focus Update checks.
    /// </summary>
    public CyclistSoundsHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    public void Setup()
    { }

    /// <summary>
    /// Sets the flags and timers back to the values they had at construction. It sends nothing to
    /// SoundManager.
    /// </summary>
    public void Reset()
    {
        isHeartbeatSoundPlaying = false;
        isGenericSummitSoundPlaying = false;
        isPlayerSpecificSummitSound1Playing = false;
        isPlayerSpecificSummitSound2Playing = false;
        
        genericSummitSoundTimer = 4f;
        playerSpecificSummitSound1Timer = 4f;
        playerSpecificSummitSound2Timer = 4f;
    }

    public void Update()
    {
        if (isGenericSummitSoundPlaying)
        {
            // Counts down by frame time. At 60 fps each tick is about 0.0167, so the flag clears
            // after roughly 240 frames.
            genericSummitSoundTimer -= Time.deltaTime;

            if (genericSummitSoundTimer <= 0f)
            {
                genericSummitSoundTimer = 4f;
                isGenericSummitSoundPlaying = false;
            }
        }

        if (isPlayerSpecificSummitSound1Playing)
        {
            playerSpecificSummitSound1Timer -= Time.deltaTime;

            if (playerSpecificSummitSound1Timer <= 0f)
            {
                isPlayerSpecificSummitSound1Playing = false;
                playerSpecificSummitSound1Timer = 4f;
            }
        }

        if (isPlayerSpecificSummitSound2Playing)
        {
            playerSpecificSummitSound2Timer -= Time.deltaTime;

            if (playerSpecificSummitSound2Timer <= 0f)
            {
                isPlayerSpecificSummitSound2Playing = false;
                playerSpecificSummitSound2Timer = 4f;
            }
        }

        // Heartbeat is a two-way switch. The flag records whether StopSound or PlaySound was last
        // sent, so each call is made only once per change.
        if (isHeartbeatSoundPlaying)
        {
            // Stops on any one of three conditions: the camera moves to another cyclist, heartbeat
            // drops below 120, or the cyclist finishes. Pause is not checked here, so pausing
            // alone leaves the heartbeat playing.
            if (cyclist != GameplayController.Instance.GameCamera.CameraFollowedCyclist
                || cyclist.Heartbeat < 120f
                || cyclist.Finished)
            {
                Singleton<SoundManager>.Instance.StopSound("HEARTBEAT");
                isHeartbeatSoundPlaying = false;
            }
        }
        else
        {
            // Starts only when all four conditions hold. For example, heartbeat 120 while
            // followed, unfinished and unpaused starts it, but heartbeat 119.9 does not.
            if (cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist
                && cyclist.Heartbeat >= 120f
                && !cyclist.Finished
                && !GameplayController.Instance.IsPaused())
            {
                Singleton<SoundManager>.Instance.PlaySound("HEARTBEAT", true);
                isHeartbeatSoundPlaying = true;
            }
        }
    }

    /// <summary>
    /// Plays "CHOPPER" for any of the five mountain gate types. Other gate types do nothing, and
    /// the timer is refilled to 4 on each trigger.
    /// </summary>
    public void PlayGateSounds(EtapeGateType gateType)
    {
        if (!isGenericSummitSoundPlaying)
        {
            if(gateType == EtapeGateType.GATE_TYPE_MOUNTAIN_1
                || gateType == EtapeGateType.GATE_TYPE_MOUNTAIN_2
                || gateType == EtapeGateType.GATE_TYPE_MOUNTAIN_3
                || gateType == EtapeGateType.GATE_TYPE_MOUNTAIN_4
                || gateType == EtapeGateType.GATE_TYPE_MOUNTAIN_HC)
            {
                isGenericSummitSoundPlaying = true;
                genericSummitSoundTimer = 4f;

                Singleton<SoundManager>.Instance.PlaySound("CHOPPER", false);
            }
        }
    }

    /// <summary>
    /// Does nothing unless the cyclist earned points. Categories 4, 3 and 2 play "SUMMIT" and
    /// categories 1 and HC play "SUMMIT_HC". Each cue has its own flag and timer, so one can play
    /// while the other is locked.
    /// </summary>
    public void PlaySoundForPassingSummitByPlayer(EtapeGateData gateData, int aquiredMountainPoints)
    {
        if (aquiredMountainPoints > 0)
        {
            if (!isPlayerSpecificSummitSound1Playing)
            {
                if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_4
                    || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_3
                    || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_2)
                {
                    isPlayerSpecificSummitSound1Playing = true;
                    playerSpecificSummitSound1Timer = 4f;

                    Singleton<SoundManager>.Instance.PlaySound("SUMMIT", false);
                    // The return skips the HC block. The two sets of types don't overlap, so that
                    // block could not match anyway.
                    return;
                }
            }

            // Reached when sound 1 is locked or the gate is not a category 4, 3 or 2 climb.
            if (!isPlayerSpecificSummitSound2Playing)
            {
                if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_1
                    || gateData.StaticData.Type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC)
                {
                    isPlayerSpecificSummitSound2Playing = true;
                    playerSpecificSummitSound2Timer = 4f;

                    Singleton<SoundManager>.Instance.PlaySound("SUMMIT_HC", false);
                }
            }
        }
    }
}
