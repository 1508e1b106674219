/*
 * Computes a 0–15 mesh index for a grid tile from the valid circuit neighbours around it. It
 * reports that index through a callback, first for the tile and then for each of its neighbours,
 * whose own indexes may change. Set the callback with OnProcess and the flag with ProcessSelf,
 * then call Execute; without a callback, Execute reports nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Zalvivo.Sim;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using System.Linq;

namespace Zalvivo.Managers
{
	public class AutoTiler
	{
		// callback calls whenever coordinates should be updated
		private Action<Point, int> callback;
		/// <summary>
		/// When true, the executed coordinate is added to each neighbour's list, so the neighbour's
		/// index counts it even if the neighbour lookup did not return it.
		/// </summary>
		private bool processSelf;
		private EntityManager entities;

		public AutoTiler(EntityManager eMan)
		{
			this.processSelf = false;
			this.entities = eMan;
		}

		public AutoTiler OnProcess(Action<Point, int> callback)
		{
			this.callback = callback;
			return this;
		}

		public AutoTiler ProcessSelf(bool processSelf)
		{
			this.processSelf = processSelf;
			return this;
		}

		public void Execute(Point coord)
		{
			// GetNeighbours calls back synchronously, so the tile is reported before its
			// neighbours.
			this.GetNeighbours(coord, delegate (List<Point> neighbours) {
				UpdateEntity(coord, neighbours);
				UpdateNeighbours(coord, neighbours);
			});
		}

		private void UpdateEntity(Point coord, List<Point> neighbours)
		{
			if (this.callback != null)
			{
				this.callback(coord, GetMeshIndex(coord, neighbours));
			}
		}

		private void UpdateNeighbours(Point coord, List<Point> neighbours)
		{
			foreach (var neighbour in neighbours)
			{
				GetNeighbours(neighbour, delegate (List<Point> grandNeighbours)
				{
					if (processSelf)
					{
						grandNeighbours.Add(coord);
					}
					UpdateEntity(neighbour, grandNeighbours);
				});
			}
		}

		private void GetNeighbours(Point coord, Action<List<Point>> cb = null)
		{
			List<ICircuitEntityBehaviour> neighbours = new List<ICircuitEntityBehaviour>(4);
			entities.GetNeighbours<ICircuitEntityBehaviour>(coord, ref neighbours);

			// FilterNeighbours decides which adjacent entities count, and only their coordinates
			// are kept.
			var validNeighbours = ConnectionValidator.FilterNeighbours(coord, neighbours);

			var neighbourCoords = new List<Point>(validNeighbours.Count);
			foreach (ICircuitEntityBehaviour neighbour in validNeighbours)
			{
				neighbourCoords.Add(neighbour.Data.Coord);
			}

			if (cb != null)
				cb(neighbourCoords);
		}

		// Returns an int between 0-15 based on the point and the neighbors
		private int GetMeshIndex(Point realCoord, List<Point> neighbours)
		{
			// Sums one bit per neighbour; with at most one neighbour per side, the total stays
			// within 0–15.
			int valueToAdd = 0;

			foreach (Point neighbour in neighbours)
			{
				valueToAdd += CalculateMeshIndex(realCoord, neighbour);
			}

			return valueToAdd;
		}

		private static int CalculateMeshIndex(Point entityCoord, Point neighbourCoord)
		{
			const int EAST = 0;
			const int NORTH = 1;
			const int WEST = 2;
			const int SOUTH = 3;

			// 1 = east, 2 = north, 4 = west, 8 = south, 0 = not neigbor
			int value = 0;
			// Neighbour y greater gives 1; otherwise x greater gives 2; otherwise y smaller gives
			// 4; otherwise x smaller gives 8; the same point gives 0. A tile at (3,3) with
			// neighbours (3,4) and (4,3) gets 1 + 2 = 3.
			value += neighbourCoord.y <= entityCoord.y ? neighbourCoord.x <= entityCoord.x ? neighbourCoord.y >= entityCoord.y ? neighbourCoord.x >= entityCoord.x ? 0 : (1 << SOUTH) : (1 << WEST) : (1 << NORTH) : (1 << EAST);

			return value;
		}
	}
}
