/*
 * Hitscan gun with an optional burst mode. FireGun checks the cooldown, then either fires once or
 * loads a burst counter. FixedUpdate then fires each time the counter is a multiple of the bullet
 * delay. fireTheBullet brackets FireBulletRaycast with a server-side collider rollback to the
 * shooter's tick.
 */
using System;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;

public class WEAPON_GunAlternateModesScript : WEAPON_BasicGun
{
    public BurstFire burstFireSettings;
    public override void FireGun()
    {
        if (attackDelayTicks > 0)
        {
            return;
        }
        attackDelayTicks = wv_attackSpeed;
        if (burstFireSettings.enabled)
        {
            // With burstLength 3 and delay 4 the counter starts at 8. Shots fire at 8, 4 and 0,
            // three shots four steps apart, and the counter then reaches -1 and stops.
            burstFireSettings.CurrentBurstFireCount = (burstFireSettings.burstDelayBetweenBullets * (burstFireSettings.burstLength - 1));
        }
        else
        {
            fireTheBullet();
        }
    }
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (burstFireSettings.enabled)
        {
            if (burstFireSettings.CurrentBurstFireCount < 0)
            {
                return;
            }
            if (burstFireSettings.CurrentBurstFireCount % burstFireSettings.burstDelayBetweenBullets == 0)
            {
                fireTheBullet();
            }
            burstFireSettings.CurrentBurstFireCount--;


        }
    }


    void fireTheBullet()
    {
        if (IsServerInitialized)
        {
            // Rollback and Return must stay paired around the raycast so colliders are restored
            // after the hit test.
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.Physics, IsOwner);
        }

        FireBulletRaycast(false);

        if (IsServerInitialized)
        {
            RollbackManager.Return();
        }

        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
        if (PAS_onFire != null)
        {
            PAS_onFire.Play();
        }
    }
}

[Serializable]
public class AltMode
{
    public bool enabled;
}
[Serializable]
public class BurstFire : AltMode
{
    public int burstLength;
    public int burstDelayBetweenBullets;
    /// <summary>
    /// -1 marks no burst in progress.
    /// </summary>
    public int CurrentBurstFireCount = -1;
}
