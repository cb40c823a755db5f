/*
 * Keeps a list of the trigger colliders currently overlapping, filtered by layerMask; hasHits
 * reports whether any remain.
 */
using FishNet.Object;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

public class SERVER_colliderForwardScript : NetworkBehaviour
{
	[ReadOnly] public List<Collider> hits = new List<Collider>();
	public LayerMask layerMask;
	void OnTriggerEnter(Collider other)
	{
		// Turns the layer number into its bit, for example layer 8 into 256, so the mask test
		// checks only that layer.
		int projectedLayerMask = 1 << other.gameObject.layer;
		if ((layerMask & projectedLayerMask) == projectedLayerMask) 
		{
			hits.Add(other);
		}
	}
	void OnTriggerExit(Collider other) 
	{
		int projectedLayerMask = 1 << other.gameObject.layer;
		if ((layerMask & projectedLayerMask) == projectedLayerMask) 
		{
			hits.Remove(other);
		}
	}
	public bool hasHits() 
	{
		return hits.Count > 0;
	}
}
