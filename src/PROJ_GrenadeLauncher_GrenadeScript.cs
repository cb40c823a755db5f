/*
 * Grenade projectile that, on its first accepted collision, spawns the explosion prefab at the
 * given position with the same source and then removes itself. The expended flag stops a second
 * explosion when several hits from one sphere-cast each call OnCollide. Start makes its own
 * collider ignore the shooter's head and body colliders, and LateUpdate spins the child model for
 * looks.
 */
using UnityEngine;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Managing.Logging;
using FishNet.Transporting;

public class PROJ_GrenadeLauncher_GrenadeScript : PROJ_BasicProjectile
{
	public Transform child;
	public SERVER_ExplosionScript explosionObj;
	private bool expended = false;

    void Start()
    {
		Physics.IgnoreCollision(source.pls.headCollider, GetComponent<Collider>());
		Physics.IgnoreCollision(source.pls.bodyCollider, GetComponent<Collider>());
    }

	public bool recursivelyCheckIfTargetIsSource(Transform target) 
	{
	
		if (target == null) {
			return false;
		}

		if (target == source.transform) {
			return true;
		}

		return recursivelyCheckIfTargetIsSource(target.parent);
		
	}

	protected override void OnCollide(Vector3 pos)
	{
		base.OnCollide(pos);
		if (expended || !collisionsEnabled) return;
		expended = true;
		print(transform.position + " " + currentVelocity + " " + missingTimeSeconds + " " + pos);
		Debug.Log("colliding at time: " + source.TimeManager.GetPreciseTick(TickType.Tick));
		SERVER_ExplosionScript createdexplosion = Instantiate(explosionObj, pos, Quaternion.identity);
		createdexplosion.source = source;
		Destroy(gameObject);
	}

	public void LateUpdate()
	{
		child.Rotate(0, 800 * Time.deltaTime, 0);
	}

}
