using FishNet.Object;
using UnityEngine;

public abstract class SERVER_WeaponScript : NetworkBehaviour
{
	[Header("objectRefs")]
	public PLAYER_PlayerScript source;
	public Transform tracerPos;
	public AudioSource SFX_MainAudioSource;
	public AudioClip SFX_HitClip;

	[Header("Weapon Values")]
	public int wv_attackSpeed;
	public float wv_recoilControl;
	public Vector2 wv_spread;
	public bool wv_isFullAuto;

	public int currentAmmo;
	public int attackDelayTicks;
	public Vector2 spread;

	private bool triggerPressed;
	private bool triggerHeld;

	void Update()
	{
		if (!IsOwner)
		{
			return;
		}
		// The |= keeps a press from any frame until the next fixed step uses it.
		triggerPressed |= Input.GetMouseButtonDown(0);
		triggerHeld = Input.GetMouseButton(0);
		// The host is already the server, so it needs no RPC.
		if (!IsServerInitialized)
		{
			sendTrigger_RPC(triggerPressed, triggerHeld);
		}
	}

	[ServerRpc]
	void sendTrigger_RPC(bool pressed, bool held)
	{
		triggerPressed |= pressed;
		triggerHeld = held;
	}

	public virtual void FixedUpdate()
	{
		if (triggerPressed)
		{
			FireMain();
		}
		if (triggerHeld)
		{
			HeldMain();
		}
		// Only the press is cleared; held lasts until the button is released.
		triggerPressed = false;
	}

	// Once per press of the trigger.
	protected abstract void FireMain();

	// Each fixed step while the trigger is held.
	protected abstract void HeldMain();

	public void onHitImmediate(Vector3 hitPoint)
	{
		SFX_MainAudioSource.PlayOneShot(SFX_HitClip, CLIENT_ClientSettingsScript.Instance.cv_globalVolume);
	}
}
