// Stand-in for FishNet (networking): one process that is server and local client at once (host), with no
// remote peers. Spawn runs the start callbacks; RPCs, Replicate and Reconcile run in place where they are
// called; the TimeManager ticks once per fixed step around the physics step.
using System;
using System.Linq;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Timing;
using UnityEngine;

namespace FishNet.Connection
{
	public class NetworkConnection
	{
		public int ClientId;
		public NetworkConnection(int clientId) => ClientId = clientId;
	}
}

namespace FishNet.Transporting
{
	public enum Channel { Reliable, Unreliable }
}

namespace FishNet.Component.Animating
{
	class NetworkAnimator { }
}

namespace FishNet.Managing.Logging
{
	enum LoggingType { }
}

namespace FishNet.Component.ColliderRollback
{
	public enum RollbackPhysicsType { Physics }

	// Every peer here sees the same tick, so there is nothing to rewind.
	public class RollbackManager
	{
		public void Rollback(PreciseTick tick, RollbackPhysicsType physicsType, bool asOwner) { }
		public void Return() { }
	}
}

namespace FishNet.Managing.Timing
{
	public enum TickType { Tick }

	public struct PreciseTick
	{
		public uint Tick;
		public PreciseTick(uint tick) => Tick = tick;
		public override string ToString() => "tick " + Tick;
	}

	public class TimeManager
	{
		public event Action OnTick, OnPostTick;
		public uint Tick;
		public PreciseTick GetPreciseTick(TickType tickType) => new PreciseTick(Tick);
		public double TimePassed(PreciseTick tick) => (Tick - tick.Tick) * (double)Time.fixedDeltaTime;

		internal void Step()
		{
			Tick++;
			OnTick?.Invoke();
			Physics.Simulate();
			OnPostTick?.Invoke();
		}
	}
}

namespace FishNet.Managing
{
	public class NetworkManager
	{
		public static NetworkManager Instance;
		public TimeManager TimeManager = new TimeManager();
		public ServerManager ServerManager = new ServerManager();
		public ClientManager ClientManager = new ClientManager();
		public RollbackManager RollbackManager = new RollbackManager();
		internal bool started;

		// Starts the server and the local client; the server spawns the network objects already in the scene.
		public void StartHost()
		{
			Instance = this;
			started = true;
			Engine.tick = TimeManager.Step;
			foreach (GameObject g in Engine.Live<UnityEngine.Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToList())
				if (g.All<FishNet.Object.NetworkBehaviour>().Any()) ServerManager.Spawn(g);
		}
	}

	public class ServerManager
	{
		public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
		{
			var behaviours = go.All<FishNet.Object.NetworkBehaviour>().ToList();
			foreach (var b in behaviours)
			{
				b.Owner = ownerConnection;
				b.spawned = true;
			}
			foreach (var b in behaviours) b.OnStartNetwork();
			foreach (var b in behaviours) b.OnStartServer();
			foreach (var b in behaviours) b.OnStartClient();
		}
	}

	public class ClientManager
	{
		public NetworkConnection Connection = new NetworkConnection(0);
	}
}

namespace FishNet.Object
{
	public class NetworkBehaviour : MonoBehaviour
	{
		internal bool spawned;
		public NetworkConnection Owner { get; internal set; }
		static NetworkManager Manager => NetworkManager.Instance;
		public bool IsServerStarted => Manager != null && Manager.started;
		public bool IsServerInitialized => spawned && IsServerStarted;
		/// <summary>
		/// Here this is tied to the server state. In FishNet, a client can be initialised without a
		/// server.
		/// </summary>
		public bool IsClientInitialized => IsServerInitialized;
		public bool IsHostInitialized => IsServerInitialized;
		public bool IsOwner => spawned && Owner == Manager.ClientManager.Connection;
		public TimeManager TimeManager => Manager.TimeManager;
		public ServerManager ServerManager => Manager.ServerManager;
		public ClientManager ClientManager => Manager.ClientManager;
		public RollbackManager RollbackManager => Manager.RollbackManager;

		public virtual void OnStartNetwork() { }
		public virtual void OnStopNetwork() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void CreateReconcile() { }
	}

	public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
	public class ObserversRpcAttribute : Attribute { public bool ExcludeOwner; }
}

namespace FishNet.Object.Prediction
{
	public interface IReplicateData { }
	public interface IReconcileData { }
	public enum ReplicateState { Invalid }
	public class ReplicateAttribute : Attribute { }
	public class ReconcileAttribute : Attribute { }
}

namespace FishNet.Object.Synchronizing
{
	public class SyncVar<T>
	{
		T value;
		public delegate void OnChanged(T prev, T next, bool asServer);
		public event OnChanged OnChange;
		public SyncVar(T initialValue = default) => value = initialValue;

		public T Value
		{
			get => value;
			set
			{
				T prev = this.value;
				this.value = value;
				// This raises the event once, with asServer true. FishNet as host also raises it
				// with asServer false for the client side.
				if (!Equals(prev, value)) OnChange?.Invoke(prev, value, true);
			}
		}
	}
}
