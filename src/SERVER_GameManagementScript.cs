/*
 * Runs the match as a networked singleton. The server holds the game state and kill counts, spawns
 * the configured objects when it starts and when each client joins, and starts or stops the game
 * for all players. Kill counters are indexed by a player's position in N_Players, which the
 * scoreboard text also walks each frame. The server increments its count and an observer RPC
 * repeats the increment on pure clients, so both sides must keep the same player order. In the
 * lobby, the main camera orbits this object.
 */
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SERVER_GameManagementScript : NetworkBehaviour
{ 
	
	public enum GameState 
	{
		LOBBY,
		PLAY,
		PAUSE
	}
	public readonly SyncVar<GameState> currentGameState = new SyncVar<GameState>();

	public static SERVER_GameManagementScript Instance;

	private void SetGameState(GameState value) 
	{
		currentGameState.Value = value;
	}

	[Unity.VisualScripting.Serialize][Header("Lobby")] public float lobby_cameraRotateSpeed = 0.1f;
	/// <summary>
	/// The orbit angle in radians, fed to Cos and Sin.
	/// </summary>
	float lobby_cameraRotatePosition;
	public float lobby_cameraDistance = 20;
	public Camera lobbycam;

	public List<GameObject> spawnOnServerStart = new List<GameObject>();


	public List <GameObject> spawnOnClientStart = new List<GameObject>();
    public PLAYER_PlayerScript C_PlayerScr;

    public List<PLAYER_PlayerScript> N_Players;

    public List<int> kills = new List<int>();
	public TextMeshProUGUI scoreboard;

    public override void OnStartClient() {
		Instance = this;
		if (IsClientInitialized) {
			onClientJoin(ClientManager.Connection);
		}
	}
    public override void OnStartNetwork() {
		// Provides 64 zero counters, so kills can be counted for N_Players indices 0 to 63.
		for (int i = 0; i < 64; i++) {
			kills.Add(0); //initialize kill counters
		}
	}

    [ServerRpc(RequireOwnership = false)]
    public void onClientJoin(NetworkConnection nc = null) //run on server, nc is filled with the calling connection
	{
        foreach (GameObject g in spawnOnClientStart)
        {
            GameObject spawned = Instantiate(g, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(spawned, nc);

			spawned.transform.position = new Vector3(N_Players.Count, 0.5f, 0);
        }
    }
	public override void OnStartServer() {
		Instance = this;

		foreach (GameObject g in spawnOnServerStart)
        {
            GameObject spawned = Instantiate(g, Vector3.zero, Quaternion.identity);
            ServerManager.Spawn(spawned);
        }
    }

    void Update()
	{
		if (IsServerInitialized || IsHostInitialized)
		{
			// Only the server or host can start the game, by pressing "o".
			if (Input.GetKeyDown("o")) 
			{
				StartGame();
			}
		}
		if (IsClientInitialized && currentGameState.Value == GameState.LOBBY) 
		{
			lobby_cameraRotatePosition += lobby_cameraRotateSpeed * Time.deltaTime;
			if (Camera.main == null) return;
			Camera.main.transform.position = new Vector3(Mathf.Cos(lobby_cameraRotatePosition) * lobby_cameraDistance, Camera.main.transform.position.y, Mathf.Sin(lobby_cameraRotatePosition) * lobby_cameraDistance);

            Camera.main.transform.LookAt(transform);
        }

        string txt = "KILLS\n";
		for (int i = 0; i < N_Players.Count; i++)
		{
			txt = txt + N_Players[i].Name.Value + " - " + kills[i] + "\n";
		}
		scoreboard.text = txt;
    }

	public void S_addKill(PLAYER_PlayerScript player) 
	{
		for (int i = 0; i < N_Players.Count; i++)
		{
			// Players are matched by name rather than by reference, so every player with that name
			// gets the kill.
			if (N_Players[i].Name.Value == player.Name.Value) 
			{
				kills[i] += 1;
				addScoreboardKill_RPC(i);
			}
		}
	}

	[ObserversRpc] public void addScoreboardKill_RPC(int index)
	{
		// On a host the server has already incremented its list in S_addKill, and skipping here
		// avoids counting twice.
		if (IsServerInitialized) return;
		kills[index] += 1;
	}

	public void StartGame()
	{	
		SetGameState(GameState.PLAY);

		foreach (PLAYER_PlayerScript P in N_Players)
		{
			P.S_startGame();
		}
		startGameRpc();
		// The camera is turned off on the server and again in the RPC on clients; lobbycam keeps
		// it so stopGameRpc can turn it back on.
		if (Camera.main != null)
		{
			lobbycam = Camera.main;
			Camera.main.gameObject.SetActive(false);
		}
	}
	[ObserversRpc] public void startGameRpc()
	{
		foreach (PLAYER_PlayerScript P in N_Players)
		{
			P.C_startGame();
		}
		if (Camera.main != null)
		{
			lobbycam = Camera.main;
			Camera.main.gameObject.SetActive(false);
		}
	}
	public void StopGame()
	{	
		SetGameState(GameState.LOBBY);
		stopGameRpc();
	}
    [ObserversRpc] public void stopGameRpc()
    {
		C_PlayerScr.stopGame();
		lobbycam.gameObject.SetActive(true);
    }
}
