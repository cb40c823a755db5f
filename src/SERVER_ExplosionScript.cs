/*
 * An explosion spawned on impact plays its particles and sound once in Start, then grows its
 * trigger scale each fixed tick until it destroys itself. Each entity touched through a head or
 * body hitbox is damaged at most once, with selfDamage when it is the source, and players are
 * pushed away from the centre. Damage is applied only where the source entity is
 * server-initialized, and source must be set straight after Instantiate, before Start runs.
 */
using FishNet.Managing;
using FishNet.Managing.Logging;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class SERVER_ExplosionScript : MonoBehaviour
{
	public SERVER_EntityScript source;
	public AudioClip explosionSound;
	public AudioSource explosionAudioSource;
	public Transform explosiveCollider;
	public List<ParticleSystem> explosionParticles = new List<ParticleSystem>();
	public float explosionSoundVolume = 0.5f;
	[FormerlySerializedAs("explosionLength")] public float wv_explosionLength;
	[FormerlySerializedAs("explosionWidthMultiplier")] public float wv_explosionWidthMultiplier;
	[FormerlySerializedAs("damage")] public float wv_damage;
	[FormerlySerializedAs("selfDamage")] public float wv_selfDamage;
	[FormerlySerializedAs("explosionKnockback")] public float wv_explosionKnockback;
	[FormerlySerializedAs("explosionSize")] public float wv_explosionSize = 0.5f;

	public Vector3 sizeLerpXZ;

	List<SERVER_EntityScript> targetsHit = new List<SERVER_EntityScript>();

	void Start()
	{
		foreach (ParticleSystem p in explosionParticles) 
		{
			ParticleSystem.MainModule main = p.main;
			main.scalingMode = ParticleSystemScalingMode.Local;
			// The particles are scaled and then detached, so they keep playing after this object
			// is destroyed.
			p.transform.localScale *= wv_explosionSize;
            p.transform.parent = null;
        }	
		Explode();
	}

	void FixedUpdate() 
	{
		if (sizeLerpXZ.z > 1) {
			Destroy(gameObject);
		}
		if (sizeLerpXZ.z < 0) return;
		// z goes from 0 to 1 over wv_explosionLength seconds; for example, a length of 0.5 with
		// 0.02 s ticks takes about 25 ticks before the z > 1 check destroys it.
		sizeLerpXZ.z += Time.fixedDeltaTime / wv_explosionLength;
		float width = sizeLerpXZ.z * wv_explosionWidthMultiplier;
		transform.localScale = new Vector3 (width, width, width);
	}
    protected virtual void Explode() 
    {
		foreach (ParticleSystem p in explosionParticles) 
		{
			p.Play();
		}

		// y is set but not read; z starts at 0 so the growth in FixedUpdate begins.
		sizeLerpXZ = new Vector3(0,1,0);
		
		explosionAudioSource.PlayOneShot(explosionSound, explosionSoundVolume * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
        print(transform.position);
	}

	void OnTriggerEnter(Collider other) 
	{
		SERVER_EntityScript target = null;

        if (other.transform.name == "HB_head" || other.transform.name == "HB_body")
        {
            target = other.transform.parent.GetComponent<SERVER_EntityScript>();
        }
		if (target != null) 
		{
			PLAYER_PlayerScript targetPls = target.pls;
			if (!source.IsServerInitialized) return;
            // Both hitboxes of one entity may enter the trigger, and this list keeps it to a
            // single hit.
            if (targetsHit.Contains(target)) return;
            targetsHit.Add(target);
            target.S_Damage(source == target ? wv_selfDamage : wv_damage, source);
			if (target != source)
			{
				source.pls.weapon().onHitImmediate(transform.position);
			}
			if (targetPls != null)
			{
				Vector3 knockbackDir = (targetPls.transform.position - transform.position).normalized;
				targetPls.velocity += knockbackDir * wv_explosionKnockback;
			}
		}
	}
}
