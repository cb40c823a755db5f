using UnityEngine;

public class CLIENT_ClientSettingsScript : MonoBehaviour
{
	public static CLIENT_ClientSettingsScript Instance;
	public float cv_globalVolume = 1;

	private void Awake()
	{
		// Sounds read the volume through Instance, so this must wake before any sound plays.
		Instance = this;
	}
}
