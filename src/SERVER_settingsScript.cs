using FishNet.Object;
using FishNet.Object.Synchronizing;

public class SERVER_settingsScript : NetworkBehaviour
{
	public static SERVER_settingsScript Instance;
	/// <summary>
	/// Defaults to 0.2, the cap the tests see on an observer's catch-up time.
	/// </summary>
	public readonly SyncVar<float> sv_maxClientLatency = new SyncVar<float>(0.2f);

	private void Awake()
	{
		Instance = this;
	}
}
