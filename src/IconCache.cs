/*
 * Finds sprites by asset name in an array assigned in the inspector.
 */
using UnityEngine;
using System;

public class IconCache : MonoBehaviour
{
	public Sprite[] icons;

	string[] names;

	void Awake()
	{
		names = new string[icons.Length];

		for (int i = 0; i < names.Length; i++) {
			names[i] = icons[i].name;
		}
	}

	public Sprite Get(string name)
	{
		// A linear search: with duplicate names the first wins, and unknown names give null.
		var id = Array.IndexOf(names, name);
		if (id < 0) return null;

		return icons[id];
	}
}
