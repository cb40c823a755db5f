/*
 * Shotgun that fires bulletCount raycasts per shot. Each pellet is offset randomly by up to half
 * of inaccuracy from the current spread. On the server all pellets are tested inside one collider
 * rollback, then one recoil kick and one sound are applied.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using UnityEngine;
using Unity.VisualScripting;
public class WEAPON_ShotgunScript : WEAPON_BasicGun
{
    [Serialize][Header("Shotgun Script")]
    public int bulletCount;

    public override void FireGun()
    {
        if (attackDelayTicks > 0)
        {
            return;
        }
        attackDelayTicks = wv_attackSpeed;
        Vector2 prevSpread = spread;

        if (IsServerInitialized)
        {
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.Physics, IsOwner);
        }
        for (int i = 0; i < bulletCount; i++)
        {
            // GetSpreadRand minus 0.5 centers the offset on zero. For example, a value of 0.9 with
            // inaccuracy 2 gives +0.8.
            spread = prevSpread + new Vector2((source.GetSpreadRand() - 0.5f) * inaccuracy, (source.GetSpreadRand() - 0.5f) * inaccuracy);

            FireBulletRaycast(i != bulletCount - 1);
        }

        if (IsServerInitialized)
        {
            RollbackManager.Return();
        }

        // spreadLerp is assigned rather than added to, starting from the spread saved before the
        // pellets were fired.
        spreadLerp = prevSpread + new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        SFX_MainAudioSource.PlayOneShot(SFX_FireClip, SFX_FireVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
        if (PAS_onFire != null)
        {
            PAS_onFire.Play();
        }
    }
}
