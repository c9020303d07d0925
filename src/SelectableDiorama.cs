/*
 * Plain data for a selectable diorama: its halo, neighboring dioramas, scene to load and balloon
 * waypoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectableDiorama : MonoBehaviour
{
	public GameObject                 Halo;
	public List<SelectableDiorama>    Neighbors;
	public string                     SceneNameToLoad;
	public Transform                  BalloonWaypoint;
}
