/*
 * Weapon that launches physical projectiles. FixedUpdate counts down the cooldown, decays the
 * recoil target and eases spread toward it. FireMain handles semi-auto and HeldMain handles
 * full-auto, and both go through FireGun. FireGun checks ammo and cooldown, spawns the owner's
 * projectile immediately, and on the server sends an RPC so other clients spawn their own copy
 * with a latency catch-up time.
 */
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using Unity.VisualScripting;
using UnityEngine;
using Unity.Collections;

public class WEAPON_BasicProjectileWeapon : SERVER_WeaponScript
{
    [Serialize][Header("Projectile Weapon Settings")]
    public PROJ_BasicProjectile projectilePrefab;
    public float projectileMuzzleVelocity;
    public AudioClip SFX_FireClip;
    public float SFX_FireVolume = 0.5f;
    /// <summary>
    /// Recoil target that spread eases toward. Each shot adds to it, and each fixed step multiplies
    /// it by wv_recoilControl.
    /// </summary>
    [ReadOnly] public Vector2 spreadLerp = new Vector2();

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        attackDelayTicks--;
        spreadLerp *= wv_recoilControl;

        // Spread closes 2% of the remaining gap each fixed step. For example, spread (0, 0) with
        // spreadLerp (-1, 0) becomes (-0.02, 0).
        spread += 0.02f * (spreadLerp - spread);
    }

    protected override void FireMain()
    {
        // FireMain fires only in semi-auto and HeldMain only in full-auto, so each mode has a
        // single firing path.
        if (!wv_isFullAuto)
        {
            FireGun();
        }
    }

    protected override void HeldMain()
    {
        if (wv_isFullAuto)
        {
            FireGun();
        }
    }

    /// <summary>
    /// Fires a projectile
    /// </summary>
    protected virtual void FireGun()
    {
        if (currentAmmo <= 0)
        {
            return;
        }
        if (attackDelayTicks > 0)
        {
            return;
        }
        // Cooldown is counted down by one per FixedUpdate, giving at most one shot every
        // wv_attackSpeed fixed steps.
        attackDelayTicks = wv_attackSpeed;

        if (IsOwner)
        {
            // The owner spawns its projectile without waiting for the server, so the shot appears
            // immediately.
            PROJ_BasicProjectile bullet = Instantiate(projectilePrefab, tracerPos.position, this.transform.rotation);
            bullet.PreStart((Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * projectileMuzzleVelocity);
            SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
            spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

            bullet.source = source.escr;


            Debug.LogWarning(source.transform.position + "   " + (Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * projectileMuzzleVelocity);
        }
        if (IsServerInitialized)
        {
            Debug.LogWarning($"{source.transform.position}   {(Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * projectileMuzzleVelocity}");
            // The shot's tick is sent with the velocity. ExcludeOwner keeps the owner, which
            // already spawned locally, from spawning a second projectile.
            FireGunRPC(source.CurrentPreciseTick, (Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * projectileMuzzleVelocity);
        }
        currentAmmo--;
    }

    [ObserversRpc(ExcludeOwner = true)]
    protected virtual void FireGunRPC(PreciseTick pt, Vector3 velocity)
    {
        Debug.LogWarning($"{source.transform.position}  <- rpc{velocity}");
        PROJ_BasicProjectile bullet = Instantiate(projectilePrefab, tracerPos.position, this.transform.rotation);
        bullet.PreStart(velocity);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        bullet.source = source.escr;

        // Time since the shot's tick, capped at sv_maxClientLatency. For example, 0.3 s elapsed
        // with a cap of 0.2 gives 0.2.
        bullet.missingTimeSeconds = Mathf.Min((float)TimeManager.TimePassed(pt), SERVER_settingsScript.Instance.sv_maxClientLatency.Value);
        print("missing time: " + bullet.missingTimeSeconds + " " + SERVER_settingsScript.Instance.sv_maxClientLatency.Value);
    }


}
