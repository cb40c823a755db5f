using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PLAYER_PlayerScript : NetworkBehaviour
{
	public readonly SyncVar<string> Name = new SyncVar<string>();

	[Header("objectRefs")]
	public SERVER_EntityScript escr;
	public Collider headCollider;
	public Collider bodyCollider;
	public SERVER_WeaponScript heldWeapon;
	public AudioSource SFX_AudioSource;
	public AudioClip SFX_HurtClip;

	[HideInInspector] public Vector3 S_teleportQueue;
	[HideInInspector] public bool S_isTeleporting;

	private Rigidbody rb;
	private Transform cam;

	public Vector3 velocity
	{
		get { return rb.linearVelocity; }
		set { rb.linearVelocity = value; }
	}

	public PreciseTick CurrentPreciseTick
	{
		get { return TimeManager.GetPreciseTick(TickType.Tick); }
	}

	public override void OnStartNetwork()
	{
		rb = GetComponent<Rigidbody>();
		cam = transform.Find("Camera");
		escr = GetComponent<SERVER_EntityScript>();
		escr.pls = this;
		heldWeapon.source = this;
		// Every spawned player joins the list, whether owned or not.
		SERVER_GameManagementScript.Instance.N_Players.Add(this);
		if (IsOwner)
		{
			SERVER_GameManagementScript.Instance.C_PlayerScr = this;
		}
	}

	public override void OnStartServer()
	{
		// Player0 for the local client, Player1 for the first joined one.
		Name.Value = "Player" + Owner.ClientId;
	}

	void FixedUpdate()
	{
		// Server only. Velocity is zeroed so a respawn keeps no momentum, and clearing the flag
		// makes the move happen once.
		if (IsServerInitialized && S_isTeleporting)
		{
			rb.position = S_teleportQueue;
			rb.linearVelocity = Vector3.zero;
			S_isTeleporting = false;
		}
	}

	public SERVER_WeaponScript weapon()
	{
		return heldWeapon;
	}

	// fraction is the part of max health lost, negative when healed
	public void TakeDamage(float fraction)
	{
		if (fraction > 0)
		{
			SFX_AudioSource.PlayOneShot(SFX_HurtClip, fraction * CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
		}
	}

	public void S_startGame()
	{
		// respawns_FFA must not be empty. Range's upper bound is exclusive, and the root lands 1
		// above the point.
		S_teleportQueue = SERVER_MapScript.Instance.respawns_FFA[Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + Vector3.up;
		S_isTeleporting = true;
	}

	public void C_startGame()
	{
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
	}

	public void stopGame()
	{
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}

	// The camera's pitch and the body's yaw, plus the held weapon's spread
	public Vector3 GetTotalRotation()
	{
		return new Vector3(cam.localEulerAngles.x + heldWeapon.spread.x, transform.eulerAngles.y + heldWeapon.spread.y, 0);
	}

	public float GetSpreadRand()
	{
		return Random.value;
	}

	/// <summary>
	/// True when target is this player or any object under it.
	/// </summary>
	public bool recursivelyCheckIfTargetIsSource(Transform target)
	{
		if (target == null)
		{
			return false;
		}
		if (target == transform)
		{
			return true;
		}
		return recursivelyCheckIfTargetIsSource(target.parent);
	}
}
