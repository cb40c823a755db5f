/*
 * Moves a projectile by its own kinematics each fixed tick instead of through the physics engine.
 * Each Move sphere-casts along the step it is about to take, then advances by velocity/60 and adds
 * downward gravity. Any hit whose transform does not belong to the shooter calls OnCollide, which
 * subclasses override. PreStart sets the velocity, and source must be assigned because checkAhead
 * reads source.pls.
 */
using UnityEngine;
using Unity.Collections;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Managing.Logging;
using FishNet.Transporting;


public class PROJ_BasicProjectile : MonoBehaviour
{
	[ReadOnly] public SERVER_EntityScript source;
	public LayerMask collisionMask;
	[ReadOnly] public Vector3 currentVelocity;

	[Unity.VisualScripting.Serialize] [Header("Collisions")] public bool collisionsEnabled = true;
	public float colliderWidth = 0.5f;

	private Rigidbody rb;

	[HideInInspector] public PreciseTick _startTick;
	[HideInInspector] public float missingTimeSeconds;
	private float _passedTime;

	/// <summary>
	/// Counts Move calls, not ticks, so catch-up steps use it up faster.
	/// </summary>
	private int life = 3600;

	public float gravityScale = 1f;

    void Awake()
    {
		rb = GetComponent<Rigidbody>();

    }

	public void FixedUpdate() 
	{

		Move();
		
		// Spends at most one extra step per tick on catch-up time; the rest carries over to later
		// ticks.
		if (missingTimeSeconds > Time.fixedDeltaTime)
		{
			
			missingTimeSeconds -= Time.fixedDeltaTime;
			Move();
		}
		if (life < 0)
		{
			Destroy(gameObject);
		}
	}

	public void Move() 
	{
		life--;
		checkAhead();
		// Each step assumes 60 steps per second whatever Time.fixedDeltaTime is; checkAhead first
		// casts over the same distance.
		transform.position += currentVelocity/60;
		transform.rotation = Quaternion.LookRotation(currentVelocity) * Quaternion.Euler(90,0,0);
		currentVelocity += 0.01f * gravityScale * Vector3.down;

	}

	public void PreStart(Vector3 velocity) 
	{
		currentVelocity = velocity;
	}

	protected virtual void OnCollide(Vector3 pos)
	{
		if (!collisionsEnabled) return;
	}

	public void checkAhead() 
	{
		RaycastHit[] hits = Physics.SphereCastAll(transform.position, colliderWidth, currentVelocity, currentVelocity.magnitude/60, collisionMask);
		foreach (RaycastHit hit in hits) 
		{
			if (!source.pls.recursivelyCheckIfTargetIsSource(hit.transform))
			{
				OnCollide(transform.position);
			}
		}
	}
}
