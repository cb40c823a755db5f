/*
 * Holds an entity's health as a server-written synced value and applies damage, healing,
 * invulnerability frames and respawn on the server, while each client draws the health bar from
 * the synced value. S_Damage is the server entry point. When health reaches zero, a player entity
 * is refilled and queued to teleport to a random free-for-all spawn, and the kill goes to the last
 * other source. S_iframes is set on the server and pushed to observers by RPC, and both sides
 * count it down each FixedUpdate.
 */
using FishNet.Component.Animating;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SERVER_EntityScript : NetworkBehaviour
{
    public float maxHealth = 100;
	public readonly SyncVar<float> health = new SyncVar<float>(); 
	[SerializeField] private float i_health;
	public string entityName;

	public int S_iframes;
	/// <summary>
	/// Reset to 0 on each hit and decremented each server tick, so it grows more negative the
	/// longer since the last hit; below -200 a dummy regenerates.
	/// </summary>
	int S_combatTimer;

	[Unity.VisualScripting.Serialize] [Header("objectRefs")] public Slider healthBar;
	public Image healthBarFill;
	public Slider healthBarFollow;
	[ReadOnly] public float sliderCache;
	public float healthBarSliderFollowSpeed = 1;
	[ReadOnly] public Vector3 lerp3_sliderCache;


	[ReadOnly] public PLAYER_PlayerScript pls;
	[ReadOnly] public SERVER_EntityScript killCredit;
    public void SetHealth(float value) 
    {
		health.Value = value;
	}

	public void setIFrames(int newValue) {
		//update server side code
		S_iframes = newValue;
		recieveIFrames_RPC(newValue);
	}
	[FishNet.Object.ObserversRpc]
	public void recieveIFrames_RPC(int newValue) {
	//recieve on clients
		S_iframes = newValue;

	}

	public override void OnStartServer() {
		health.Value = maxHealth;
	}
	public override void OnStartClient() {
		if (IsOwner) {
			// Only the owning client forwards health changes to its player script.
			health.OnChange += sendDamage;
		}
	}
	
	public ParticleSystem headshotParticleSystem;

	/// <summary>
	/// The combat timer resets even during i-frames, and self-damage such as falling keeps the
	/// earlier killCredit, so a fall after another entity's hit still credits that entity.
	/// </summary>
	public virtual void S_Damage(float damage, SERVER_EntityScript source) //runs on server
	{
        S_combatTimer = 0;

		if (S_iframes > 0) {
			return; //cancel if in I frames
		}

		if (source != this)
		{
			killCredit = source;

		}

		SetHealth(health.Value - damage);
		if (health.Value <= 0)
		{
			SetHealth(0);
			if (pls != null) { //player is not a dummy
				if (killCredit != null)
				{
					SERVER_GameManagementScript.Instance.S_addKill(killCredit.pls);
				}
				SetHealth(maxHealth);
                S_combatTimer = 0;
                // Adding Vector3.up places the target one unit above the spawn transform.
                pls.S_teleportQueue = SERVER_MapScript.Instance.respawns_FFA[UnityEngine.Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + Vector3.up;
				pls.S_isTeleporting = true;
				setIFrames(50);
                killCredit = null;
            }
			// Dummies are not refilled here; they stay at 0 with 100 i-frames, during which
			// FixedUpdate heals 1% of max per tick, up to full in 100 ticks.
			if (entityName == "dummy") //is a dummy 
			{
				setIFrames(100);
			}
		}
	}

	public void S_SpawnHeadshotParticles() 
	{
		if (headshotParticleSystem != null) 
		{
			headshotParticleSystem.Play();
		}
	}
	public void S_Heal(float heal) {
		SetHealth(Mathf.Clamp(health.Value + heal, 0, maxHealth));
	}
	public virtual void FixedUpdate() 
	{
		// Runs on every peer before the server check, so clients also count down the value pushed
		// by the RPC.
		S_iframes--;
		if (!IsServerInitialized) return; //rest is server game logic below

		S_combatTimer--;
		if (entityName == "dummy") 
		{
			if (S_iframes > 0) 
			{
				S_Heal(maxHealth * 0.01f);
				//heal up when its in iframes
			}
			if (S_combatTimer < -200) {
				S_Heal(maxHealth * 0.01f);
				//not taking damage for a bit, heal up
			}
		}

		if (transform.position.y < -10) //falling in the void
		{
			S_Damage(10, this); 
		}
    }

	public void LateUpdate() 
	{

		//Update healthbar on client
		i_health = health.Value;

		float globalHealth = health.Value / maxHealth;

		// When health drops, the follow animation restarts: x is progress, y the old bar value, z
		// the new one. For example, 0.8 to 0.5 slides the follow bar from 0.8 down to 0.5 over
		// 1/healthBarSliderFollowSpeed seconds, since Lerp clamps x at 1.
		if (globalHealth<healthBar.value) {
			lerp3_sliderCache = new Vector3(0, healthBar.value, globalHealth);
		}

		lerp3_sliderCache.x += Time.deltaTime * healthBarSliderFollowSpeed;
		healthBarFollow.value = Mathf.Lerp(lerp3_sliderCache.y, lerp3_sliderCache.z, lerp3_sliderCache.x);
        healthBar.value = globalHealth;
		
		if (healthBarFill != null) 
		{
			if (S_iframes > 0) 
			{
				healthBarFill.color = Color.cyan;
			}
			else 
			{
				healthBarFill.color = Color.red;
			}
		}
	}



	public void sendDamage(float prev, float next, bool asServer)
	{
		// A positive prev-next means damage; for example, 100 to 75 with max 100 passes 0.25, and
		// healing passes a negative fraction.
		pls.TakeDamage((prev-next)/maxHealth);
	}
}
