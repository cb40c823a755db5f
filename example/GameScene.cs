// The engine's part: builds what the Unity scene and its prefabs would hold, starts the network as host,
// holds each input line's keys for its frames and tells what a player would see.
using System;
using System.Collections.Generic;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GameScene
{
	/// <summary>
	/// Layers are used as bit positions: the masks below are 1 &lt;&lt; layer, so ground plus
	/// hitbox is 64 + 256 = 320.
	/// </summary>
	public const int GroundLayer = 6, PlayerLayer = 7, HitboxLayer = 8, ProjectileLayer = 9;
	public SERVER_GameManagementScript manager;
	public SERVER_EntityScript dummy;
	public Camera lobbyCamera;
	/// <summary>
	/// Pre-incremented, so joined clients get ids 1, 2, ... and never the local client's 0.
	/// </summary>
	int clients;

	public GameScene(string weapon = "grenade")
	{
		Engine.Reset();
		var ground = new GameObject("Ground") { layer = GroundLayer };
		// A box 1 high centred at y -0.5 puts the ground's top at y 0, where the respawn points
		// sit.
		ground.transform.position = new Vector3(0, -0.5f, 0);
		Box(ground, new Vector3(20, 1, 20), false);

		var map = new GameObject("Map").AddComponent<SERVER_MapScript>();
		map.respawns_FFA = new List<Transform> { Child(map.gameObject, "FFA_0", new Vector3(-4, 0, -4)).transform, Child(map.gameObject, "FFA_1", new Vector3(4, 0, -4)).transform };
		new GameObject("ClientSettings").AddComponent<CLIENT_ClientSettingsScript>();
		lobbyCamera = new GameObject("LobbyCamera") { tag = "MainCamera" }.AddComponent<Camera>();
		lobbyCamera.transform.position = new Vector3(20, 10, 0);

		var settings = new GameObject("ServerSettings") { prefab = true };
		settings.AddComponent<SERVER_settingsScript>();
		manager = new GameObject("GameManager").AddComponent<SERVER_GameManagementScript>();
		manager.scoreboard = manager.gameObject.AddComponent<TextMeshProUGUI>();
		manager.lobbycam = lobbyCamera;
		manager.spawnOnServerStart.Add(settings);
		manager.spawnOnClientStart.Add(Player(weapon));

		var d = new GameObject("Dummy");
		d.transform.position = new Vector3(1, 1, 6);
		// Only the child hitbox can be hit. Weapons mask ground and hitbox layers, and the dummy's
		// root has no collider.
		dummy = Entity(d);
		dummy.entityName = "dummy";
		Box(Child(d, "HB_body", Vector3.zero, HitboxLayer), new Vector3(1, 2, 1), true);

		// This comes last because host start spawns the root objects with network behaviours that
		// exist at this point.
		new NetworkManager().StartHost();
	}

	GameObject Player(string weapon)
	{
		var p = new GameObject("Player") { prefab = true, layer = PlayerLayer };
		p.AddComponent<Rigidbody>().linearDamping = 4;
		Box(p, new Vector3(1, 2, 1), false);
		var asset = new InputActionAsset();
		asset.actions.AddRange(new[] {
			new InputAction("Horizontal", () => Axis("d", "a")), new InputAction("Vertical", () => Axis("w", "s")),
			new InputAction("Jump", () => Axis("space", "")), new InputAction("Pitch", () => Input.mouseDelta.y), new InputAction("Yaw", () => Input.mouseDelta.x) });
		var controller = p.AddComponent<FirstPersonController>();
		// These controller fields are private, so they are set by name. Renaming one makes
		// GetField return null and this call throw.
		Set(controller, "inputActionAsset", asset);
		Set(controller, "movementSpeed", 20f);
		Set(controller, "jumpSpeed", 8f);
		Set(controller, "feetOffset", new Vector3(0, -1, 0));
		Set(controller, "feetRadius", 0.1f);
		Set(controller, "groundLayers", (LayerMask)(1 << GroundLayer));
		Set(controller, "pitchSensitivity", 1f);
		Set(controller, "yawSensitivity", 1f);
		Set(controller, "renderers", new[] { p.AddComponent<Renderer>() });
		Entity(p);

		var player = p.AddComponent<PLAYER_PlayerScript>();
		player.SFX_AudioSource = p.AddComponent<AudioSource>();
		player.SFX_HurtClip = new AudioClip { name = "hurt" };
		Child(p, "Camera", new Vector3(0, 0.7f, 0)).AddComponent<Camera>();
		// The head hitbox is at the camera's height. The body hitbox runs from y -1 to 0.5 about
		// the root, so its bottom meets the feet offset.
		player.headCollider = Box(Child(p, "HB_head", new Vector3(0, 0.7f, 0), HitboxLayer), new Vector3(0.5f, 0.5f, 0.5f), true);
		player.bodyCollider = Box(Child(p, "HB_body", new Vector3(0, -0.25f, 0), HitboxLayer), new Vector3(0.8f, 1.5f, 0.8f), true);

		var w = Child(p, "Weapon", new Vector3(0.3f, 0.4f, 0.5f));
		// Any name other than shotgun or burst, the default grenade included, gives the launcher.
		SERVER_WeaponScript gun = weapon == "shotgun" ? Shotgun(w) : weapon == "burst" ? Burst(w) : Launcher(w);
		gun.tracerPos = Child(w, "Muzzle", new Vector3(0, 0, 0.3f)).transform;
		gun.SFX_MainAudioSource = w.AddComponent<AudioSource>();
		gun.SFX_HitClip = new AudioClip { name = "hitmarker" };
		gun.wv_recoilControl = 0.9f;
		gun.wv_spread = new Vector2(2, 2);
		player.heldWeapon = gun;
		return p;
	}

	SERVER_WeaponScript Launcher(GameObject w)
	{
		var launcher = w.AddComponent<WEAPON_BasicProjectileWeapon>();
		launcher.wv_attackSpeed = 30;
		launcher.currentAmmo = 6;
		launcher.projectileMuzzleVelocity = 20;
		launcher.SFX_FireClip = new AudioClip { name = "grenade_launch" };

		var g = new GameObject("Grenade") { prefab = true, layer = ProjectileLayer };
		Box(g, new Vector3(0.2f, 0.2f, 0.2f), true);
		var grenade = g.AddComponent<PROJ_GrenadeLauncher_GrenadeScript>();
		grenade.collisionMask = 1 << GroundLayer | 1 << HitboxLayer;
		grenade.child = Child(g, "Spinner", Vector3.zero).transform;
		launcher.projectilePrefab = grenade;

		var x = new GameObject("Explosion") { prefab = true };
		Box(x, Vector3.one, true);
		var explosion = x.AddComponent<SERVER_ExplosionScript>();
		explosion.explosionAudioSource = x.AddComponent<AudioSource>();
		explosion.explosionSound = new AudioClip { name = "explosion" };
		explosion.explosionParticles.Add(Child(x, "ExplosionParticles", Vector3.zero).AddComponent<ParticleSystem>());
		explosion.wv_explosionLength = 0.25f;
		explosion.wv_explosionWidthMultiplier = 5;
		explosion.wv_damage = 30;
		explosion.wv_selfDamage = 15;
		explosion.wv_explosionKnockback = 10;
		grenade.explosionObj = explosion;
		return launcher;
	}

	SERVER_WeaponScript Shotgun(GameObject w)
	{
		// Eight pellets of 8 damage each, so a round that all hits takes 64 health and one round
		// of ammo.
		var shotgun = Gun(w.AddComponent<WEAPON_ShotgunScript>(), 8, 40, 6);
		shotgun.bulletCount = 8;
		shotgun.inaccuracy = 4;
		return shotgun;
	}

	SERVER_WeaponScript Burst(GameObject w)
	{
		// Bursts of three 10-damage shots, so one trigger pull spends 3 of the 30 rounds.
		var burst = Gun(w.AddComponent<WEAPON_GunAlternateModesScript>(), 10, 20, 30);
		burst.burstFireSettings.enabled = true;
		burst.burstFireSettings.burstLength = 3;
		burst.burstFireSettings.burstDelayBetweenBullets = 4;
		return burst;
	}

	T Gun<T>(T gun, float damage, int attackSpeed, int ammo) where T : WEAPON_BasicGun
	{
		gun.wv_damage = damage;
		gun.wv_attackSpeed = attackSpeed;
		gun.currentAmmo = ammo;
		gun.collisionMask = 1 << GroundLayer | 1 << HitboxLayer;
		gun.SFX_FireClip = new AudioClip { name = "gunshot" };
		gun.PAS_onFire = Child(gun.gameObject, "MuzzleFlash", Vector3.zero).AddComponent<ParticleSystem>();
		return gun;
	}

	static SERVER_EntityScript Entity(GameObject g)
	{
		var e = g.AddComponent<SERVER_EntityScript>();
		var bar = Child(g, "HealthBar", Vector3.zero);
		e.healthBar = bar.AddComponent<Slider>();
		e.healthBarFollow = Child(bar, "Follow", Vector3.zero).AddComponent<Slider>();
		e.healthBarFill = Child(bar, "Fill", Vector3.zero).AddComponent<Image>();
		e.healthBar.value = e.healthBarFollow.value = 1;
		e.lerp3_sliderCache = new Vector3(1, 1, 1);
		return e;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition, int layer = 0)
	{
		var g = new GameObject(name) { layer = layer };
		g.transform.parent = parent.transform;
		g.transform.localPosition = localPosition;
		return g;
	}

	static Collider Box(GameObject g, Vector3 size, bool trigger)
	{
		var c = g.AddComponent<BoxCollider>();
		c.size = size;
		c.isTrigger = trigger;
		return c;
	}

	// A private [SerializeField], as the editor sets it.
	static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	static float Axis(string plus, string minus) => (Input.GetKey(plus) ? 1 : 0) - (Input.GetKey(minus) ? 1 : 0);

	// "[N] token..." holds its keys for N frames; join and stop are done once. False for a comment.
	public bool Run(string line)
	{
		if (line.TrimStart().StartsWith("#")) return false;
		var tokens = new List<string>(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		int frames = 1;
		// A leading number is the frame count: "30 w" holds w for 30 frames, and "40" alone waits
		// 40 frames. A count of 0 or less runs no frame but still does join and stop.
		if (tokens.Count > 0 && int.TryParse(tokens[0], out int n))
		{
			frames = n;
			tokens.RemoveAt(0);
		}
		// Remove takes only the first match, so each of these runs at most once a line and never
		// becomes a key. Join comes before stop.
		if (tokens.Remove("join")) manager.onClientJoin(new NetworkConnection(++clients));
		if (tokens.Remove("stop")) manager.StopGame();
		var keys = new List<string>();
		Vector2 look = default;
		foreach (string t in tokens)
		{
			if (t.StartsWith("look="))
			{
				// look=x,y sets the mouse delta for every frame of the line. Without a comma, v[1]
				// throws.
				string[] v = t.Substring(5).Split(',');
				look = new Vector2(float.Parse(v[0]), float.Parse(v[1]));
			}
			else keys.Add(t == "fire" ? "mouse0" : t);
		}
		for (int i = 0; i < frames; i++)
		{
			// Keys are set on every frame and dropped when a later line lacks them. To press a key
			// twice, a line without it must come in between.
			Input.Set(keys, look);
			Engine.Frame();
		}
		return true;
	}

	public string Status()
	{
		string s = $"frame {Time.frameCount} {manager.currentGameState.Value} cursor {Cursor.lockState} lobbycam {lobbyCamera.transform.position}";
		foreach (PLAYER_PlayerScript p in manager.N_Players)
		{
			// Local x is in 0..360 and is shown as -180..180, so 292.5 reads as -67.5.
			float pitch = p.transform.Find("Camera").localEulerAngles.x;
			s += $" | {p.Name.Value} {p.transform.position} yaw {p.transform.eulerAngles.y:F1} pitch {(pitch > 180 ? pitch - 360 : pitch):F1} {Health(p.escr)} ammo {p.weapon().currentAmmo}";
		}
		return s + $" | dummy {dummy.transform.position} {Health(dummy)} | {manager.scoreboard.text.Replace('\n', ' ')}";
	}

	/// <summary>
	/// iframes below 0 show as 0. Any fill colour but cyan is reported as red.
	/// </summary>
	static string Health(SERVER_EntityScript e) =>
		$"health {e.health.Value:F0} bar {e.healthBar.value:F2} follow {e.healthBarFollow.value:F2} fill {(e.healthBarFill.color == Color.cyan ? "cyan" : "red")} iframes {Math.Max(e.S_iframes, 0)}";
}
