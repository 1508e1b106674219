/*
 * Component holding only a public level name string, serialized for the inspector.
 */
using UnityEngine;

public class LoadLevelOnStart : MonoBehaviour {
	public string level;
 }
