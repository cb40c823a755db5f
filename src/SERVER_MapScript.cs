/*
 * A scene singleton set in Awake that holds respawn points; S_Damage picks a random FFA one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SERVER_MapScript : MonoBehaviour
{
    public static SERVER_MapScript Instance;
    public List<Transform> respawns_FFA;
    public List<Transform> respawns_BLUE;
    public List<Transform> respawns_RED;

    private void Awake()
    {
        Instance = this;
    }
}
