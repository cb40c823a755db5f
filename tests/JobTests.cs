// One test a job of shared/jobs.md, through the example's scene and its input lines, then the rules the jobs rest on.
using System;
using System.IO;
using System.Reflection;
using FishNet.Managing.Timing;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds a new GameScene with Play and drives it with input lines; the tests run one at
/// a time because Printed swaps the global Console.Out and the asserts read statics such as Cursor
/// and Camera.main.
/// </summary>
public class JobTests
{
	GameScene scene;
	/// <summary>
	/// Index 1 is the player that a join line adds, and every test that uses it runs join first.
	/// </summary>
	PLAYER_PlayerScript Player(int i = 0) => scene.manager.N_Players[i];
	SERVER_EntityScript Dummy => scene.dummy;

	/// <summary>
	/// Replaces the scene, so each Play starts again from the weapon's setup and drops whatever the
	/// previous Play left behind.
	/// </summary>
	void Play(string weapon, params string[] lines)
	{
		scene = new GameScene(weapon);
		Run(lines);
	}

	/// <summary>
	/// Lines run in the given order, so each one sees the state that the earlier ones left; a count
	/// such as 190 runs that many steps, as the heal test's 190 plus 20 against its 200 quiet steps
	/// shows.
	/// </summary>
	void Run(params string[] lines)
	{
		foreach (string line in lines) scene.Run(line);
	}

	// What the stand-ins print (sounds, logs) while the lines run.
	string Printed(Action run)
	{
		// The old writer is put back afterwards, so output from later lines reaches the console
		// again.
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		run();
		Console.SetOut(console);
		return output.ToString();
	}

	[Fact]
	public void Move_pushes_relative_to_facing_and_diagonal_is_no_faster()
	{
		// The spawn is (1, 1, 0): the diagonal check measures from there and the turned run adds
		// the distance to x = 1, so 30 steps forward must carry the player past z 1.2.
		Play("grenade", "30 w");
		float straight = Player().transform.position.z;
		Assert.True(straight > 1.2f);
		Play("grenade", "30 w d");
		Assert.Equal(straight, (Player().transform.position - new Vector3(1, 1, 0)).magnitude, 2);
		// Turning 90 degrees first makes w push along +x instead of +z, so x ends at 1 plus the
		// same distance.
		Play("grenade", "look=90,0", "30 w");
		Assert.Equal(1 + straight, Player().transform.position.x, 2);
	}

	[Fact]
	public void Jump_only_from_the_ground()
	{
		// Presses space once, then runs 60 steps holding the given keys and keeps the highest y
		// reached.
		float Peak(string held)
		{
			Play("grenade", "space");
			float peak = 0;
			for (int i = 0; i < 60; i++)
			{
				Run(held);
				peak = Math.Max(peak, Player().transform.position.y);
			}
			return peak;
		}
		float tapped = Peak("");
		Assert.True(tapped > 1.8f);
		// Holding space through the flight gives the same peak to 3 places, so no extra push comes
		// while the player is airborne.
		Assert.Equal(tapped, Peak("space"), 3);
	}

	[Fact]
	public void Look_turns_body_by_yaw_and_camera_by_clamped_pitch()
	{
		Play("grenade", "look=30,0", "100 look=0,1");
		Assert.Equal(30, Player().transform.eulerAngles.y, 2);
		// 100 steps of looking up stop at the clamp, and eulerAngles reports angles in 0..360, so
		// a pitch of -67.5 reads as 292.5.
		Assert.Equal(360 - 67.5f, Player().transform.Find("Camera").localEulerAngles.x, 2);
		Run("200 look=0,-1");
		// Two hundred steps the other way pass back through zero and stop at the opposite clamp,
		// +67.5.
		Assert.Equal(67.5f, Player().transform.Find("Camera").localEulerAngles.x, 2);
	}

	[Fact]
	public void Escape_toggles_the_cursor_and_the_game_start_locks_it()
	{
		Play("grenade", "escape");
		Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
		Run("", "escape");
		Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
		// o starts play, as the lobby test shows, and that locks the cursor again.
		Run("o");
		Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
	}

	[Fact]
	public void Owner_hides_its_renderers_and_other_players_cameras_are_off()
	{
		Play("grenade", "join");
		// Player 0 is the one this process owns, so its own body is hidden and only its camera
		// stays active.
		Assert.False(Player().GetComponent<Renderer>().enabled);
		Assert.True(Player().transform.Find("Camera").gameObject.activeSelf);
		Assert.True(Player(1).GetComponent<Renderer>().enabled);
		Assert.False(Player(1).transform.Find("Camera").gameObject.activeSelf);
	}

	[Fact]
	public void Grenade_flies_past_its_shooter_and_explodes_on_the_dummy()
	{
		Play("grenade");
		// Where it met the dummy, the grenade's velocity had fallen by 12 steps of gravity.
		Assert.Contains("(0.00, -0.12, 20.00)", Printed(() => Run("fire", "40")));
		// The launcher starts with 6 rounds, as the 6 - 3 below shows, so one shot leaves 5; the
		// shooter takes no damage from a grenade that flies past it.
		Assert.Equal(5, Player().weapon().currentAmmo);
		Assert.Equal(100, Player().escr.health.Value);
		// One process: the host's shot also runs FireGunRPC, so two grenades, each explosion hitting once.
		Assert.Equal(100 - 2 * 30, Dummy.health.Value);
	}

	[Fact]
	public void Projectile_weapon_semi_or_full_auto_with_attack_delay_and_ammo()
	{
		// In semi-auto, holding fire for 60 steps still fires only once.
		Play("grenade", "60 fire");
		Assert.Equal(5, Player().weapon().currentAmmo);
		Play("grenade");
		Player().weapon().wv_isFullAuto = true;
		// Held for 62 steps, full auto fires three times rather than every step, so the attack
		// delay spaces the shots.
		Run("62 fire");
		Assert.Equal(6 - 3, Player().weapon().currentAmmo);
		Play("grenade");
		Player().weapon().currentAmmo = 0;
		// With no ammo the trigger fires nothing, and the dummy stays at 100.
		Run("fire", "40");
		Assert.Equal(100, Dummy.health.Value);
	}

	[Fact]
	public void Observer_copy_catches_up_by_the_time_since_the_shot_capped_by_latency()
	{
		Play("grenade", "30");
		MethodInfo rpc = typeof(WEAPON_BasicProjectileWeapon).GetMethod("FireGunRPC", BindingFlags.Instance | BindingFlags.NonPublic);
		// Calls the private FireGunRPC by reflection with a shot tick that is ticksAgo ticks
		// before the player's current one, and captures the missing time that the catch-up prints.
		string Missing(uint ticksAgo) => Printed(() => rpc.Invoke(Player().weapon(), new object[] { new PreciseTick(Player().CurrentPreciseTick.Tick - ticksAgo), Vector3.forward }));
		Assert.Contains("missing time: 0.1", Missing(6));
		// 30 ticks ago is past the latency cap, which prints exactly 0.2 (the space after it rules
		// out longer numbers); the repeated call shows that the cap holds on a second call too.
		Assert.Contains("missing time: 0.2 ", Missing(30));
		Assert.Contains("missing time: 0.2 ", Missing(30));
	}

	[Fact]
	public void Explosion_hits_each_entity_once_with_self_damage_and_knockback()
	{
		// Looking fully down and firing lands both grenades near the shooter: two blasts at 15
		// each take it to 70, knockback pushes it back past z -0.5, and the dummy is out of reach.
		Play("grenade", "100 look=0,-1", "fire", "30");
		Assert.Equal(100 - 2 * 15, Player().escr.health.Value);
		Assert.True(Player().transform.position.z < -0.5f);
		Assert.Equal(100, Dummy.health.Value);
		Play("grenade", "100 look=0,-1");
		var launcher = (WEAPON_BasicProjectileWeapon)Player().weapon();
		((PROJ_GrenadeLauncher_GrenadeScript)launcher.projectilePrefab).explosionObj.wv_explosionKnockback = 0;
		Run("fire", "30");
		// Both of the player's hitboxes are inside each explosion.
		Assert.Equal(100 - 2 * 15, Player().escr.health.Value);
	}

	[Fact]
	public void Shotgun_fires_all_pellets_for_one_round()
	{
		// One round sends 8 pellets of 8 damage each, so 100 - 64 = 36, and the ammo drops by one.
		Play("shotgun", "fire", "2");
		Assert.Equal(100 - 8 * 8, Dummy.health.Value);
		Assert.Equal(5, Player().weapon().currentAmmo);
	}

	[Fact]
	public void Burst_fires_its_shots_apart()
	{
		// After 4 steps only the first burst shot (10 damage) has landed; 20 more steps bring all
		// three, 100 - 30 = 70, at one round each out of 30.
		Play("burst", "fire", "4");
		Assert.Equal(90, Dummy.health.Value);
		Run("20");
		Assert.Equal(70, Dummy.health.Value);
		Assert.Equal(27, Player().weapon().currentAmmo);
		// No shot before the trigger; with burst off, one shot a trigger.
		Play("burst", "4");
		Assert.Equal(30, Player().weapon().currentAmmo);
		((WEAPON_GunAlternateModesScript)Player().weapon()).burstFireSettings.enabled = false;
		// With burst disabled, the same trigger gives a single 10-damage shot.
		Run("fire", "20");
		Assert.Equal(90, Dummy.health.Value);
	}

	[Fact]
	public void Kill_credits_the_shooter_and_respawns_the_victim_with_iframes()
	{
		// Player 1 joins and strafes 30 steps with a, then ten 9-degree look steps turn player 0
		// by 90 degrees, and its first shotgun shot takes player 1 to 36.
		Play("shotgun", "join", "30 a", "60", "10 look=9,0", "fire", "45");
		Assert.Equal(36, Player(1).escr.health.Value);
		Run("fire", "2");
		// The second shot's 64 damage exceeds the 36 left, so player 1 dies and respawns at the
		// spawn with full health and iframes, and the kill is credited to player 0.
		Assert.Equal(100, Player(1).escr.health.Value);
		Assert.Equal(new Vector3(4, 1, -4), Player(1).transform.position);
		Assert.Equal(48, Player(1).escr.S_iframes);
		Assert.Equal("KILLS\nPlayer0 - 1\nPlayer1 - 0\n", scene.manager.scoreboard.text);
		// No damage in iframes.
		Player(1).escr.S_Damage(50, Player().escr);
		Assert.Equal(100, Player(1).escr.health.Value);
	}

	[Fact]
	public void The_void_hurts_the_owner_who_hears_it_and_respawns()
	{
		Play("grenade");
		// Below the map the owner takes damage: within 5 steps it hears the hurt sound and drops
		// to 50.
		Player().transform.position = new Vector3(0, -20, 0);
		Assert.Contains("[sound] hurt at volume 0.1", Printed(() => Run("5")));
		Assert.Equal(50, Player().escr.health.Value);
		// Six more steps respawn it at the spawn point with full health.
		Run("6");
		Assert.Equal(100, Player().escr.health.Value);
		Assert.Equal(new Vector3(4, 1, -4), Player().transform.position);
	}

	[Fact]
	public void Dummy_heals_in_iframes_and_after_200_quiet_steps()
	{
		Play("shotgun", "fire", "2");
		// The 2 steps of the shot plus 190 make 192, below 200, so there is no healing yet; 20
		// more steps pass 200.
		Run("190");
		Assert.Equal(36, Dummy.health.Value);
		Run("20");
		Assert.True(Dummy.health.Value > 36);
		// A second 64-damage shot would take the 36 below zero, yet the dummy stays at 1 with 99
		// iframes, and it heals to 99 while they last.
		Play("shotgun", "fire", "45", "fire", "2");
		Assert.Equal((1f, 99), (Dummy.health.Value, Dummy.S_iframes));
		Run("99");
		Assert.Equal(99, Dummy.health.Value);
	}

	[Fact]
	public void Health_bar_follows_easing_down_and_fills_cyan_in_iframes()
	{
		Play("shotgun", "fire", "2");
		// healthBar shows health / 100 at once, while healthBarFollow is still easing down from 1
		// two steps after the hit and reaches 0.36 within 60 steps.
		Assert.Equal(0.36f, Dummy.healthBar.value, 3);
		Assert.InRange(Dummy.healthBarFollow.value, 0.37f, 0.99f);
		Assert.Equal(Color.red, Dummy.healthBarFill.color);
		Run("60");
		Assert.Equal(0.36f, Dummy.healthBarFollow.value, 3);
		// Setting iframes turns the fill cyan on the next step.
		Dummy.setIFrames(10);
		Run("");
		Assert.Equal(Color.cyan, Dummy.healthBarFill.color);
	}

	[Fact]
	public void Lobby_orbits_the_camera_then_o_plays_and_stop_returns()
	{
		Play("grenade", "30");
		Assert.Equal(1, scene.manager.N_Players.Count);
		Assert.NotNull(SERVER_settingsScript.Instance);
		// During the lobby the camera stays at horizontal distance 20 from the origin.
		Assert.Equal(20, new Vector3(Camera.main.transform.position.x, 0, Camera.main.transform.position.z).magnitude, 3);
		Assert.True(Camera.main.transform.position.z > 0.9f);
		// o and then one step start play: the lobby camera is no longer the main camera, and the
		// player is placed at the spawn.
		Run("o", "");
		Assert.Equal(SERVER_GameManagementScript.GameState.PLAY, scene.manager.currentGameState.Value);
		Assert.Null(Camera.main);
		Assert.Equal(new Vector3(4, 1, -4), Player().transform.position);
		// stop goes back to the lobby: its camera is the main camera again and the cursor is
		// unlocked.
		Run("stop");
		Assert.Equal(SERVER_GameManagementScript.GameState.LOBBY, scene.manager.currentGameState.Value);
		Assert.Equal(scene.lobbyCamera, Camera.main);
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
	}

	[Fact]
	public void Trigger_zone_keeps_the_colliders_of_its_layers_inside_it()
	{
		Play("grenade");
		// A unit trigger box at (1, 1, 3), on the path that the player walks forward from (1, 1,
		// 0); the mask holds only the player layer.
		var zone = new GameObject("Zone");
		zone.transform.position = new Vector3(1, 1, 3);
		zone.AddComponent<BoxCollider>().isTrigger = true;
		var forward = zone.AddComponent<SERVER_colliderForwardScript>();
		forward.layerMask = 1 << GameScene.PlayerLayer;
		Run("40 w");
		Assert.True(forward.hasHits());
		Assert.Equal(Player().GetComponent<Collider>(), Assert.Single(forward.hits));
		// Walking back for 60 steps leaves the box, and the exit empties hits.
		Run("60 s");
		Assert.False(forward.hasHits());
	}

	[Fact]
	public void DeserializeUint_gives_32_flags_lowest_bit_first()
	{
		// 0x80000005 has bits 0, 2 and 31 set (5 is binary 101), and index i of the result is bit
		// i.
		bool[] flags = Helpers.DeserializeUint(0x80000005);
		Assert.Equal(32, flags.Length);
		Assert.Equal(new[] { 0, 2, 31 }, Array.FindAll(new[] { 0, 1, 2, 3, 30, 31 }, i => flags[i]));
	}
}
