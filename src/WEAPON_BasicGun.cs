using UnityEngine;

public abstract class WEAPON_BasicGun : SERVER_WeaponScript
{
	[Header("Gun Settings")]
	public float wv_damage;
	public LayerMask collisionMask;
	public AudioClip SFX_FireClip;
	public float SFX_FireVolume = 0.5f;
	public ParticleSystem PAS_onFire;
	public float inaccuracy;
	public Vector2 spreadLerp = new Vector2();

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		attackDelayTicks--;
		spreadLerp *= wv_recoilControl;
		spread += 0.02f * (spreadLerp - spread);
	}

	protected override void FireMain()
	{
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

	public abstract void FireGun();

	/// <summary>
	/// Fires one ray along the aim. moreToFollow is true while more pellets of the same shot follow;
	/// false ends the shot and spends one round.
	/// </summary>
	public void FireBulletRaycast(bool moreToFollow)
	{
		if (currentAmmo <= 0)
		{
			return;
		}
		Vector3 direction = Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward;
		Vector3 origin = tracerPos.position;
		RaycastHit hit;
		// The shooter's own hitboxes are passed over: the ray goes on from where it met them.
		while (Physics.Raycast(origin, direction, out hit, 1000, collisionMask) && source.recursivelyCheckIfTargetIsSource(hit.transform))
		{
			origin = hit.point;
		}
		if (hit.collider != null && (hit.transform.name == "HB_head" || hit.transform.name == "HB_body"))
		{
			SERVER_EntityScript target = hit.transform.parent.GetComponent<SERVER_EntityScript>();
			if (IsServerInitialized)
			{
				target.S_Damage(wv_damage, source.escr);
				if (hit.transform.name == "HB_head")
				{
					target.S_SpawnHeadshotParticles();
				}
			}
			onHitImmediate(hit.point);
		}
		if (!moreToFollow)
		{
			currentAmmo--;
		}
	}
}
