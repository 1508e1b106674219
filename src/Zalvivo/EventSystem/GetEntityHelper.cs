/*
 * Picks one on-board entity that matches an EntityType filter. GetEntity refills a reused list
 * from the EntityManager and removes entities that fail the filter. It then returns either the
 * entity nearest the camera's focus point or a random one. The list is state shared across calls
 * and is cleared at the start of each one. The result is null when nothing matches or the mode is
 * not handled.
 */
using System;
using FullSerializer;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.Events;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.EventSystem 
{
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public class GetEntityHelper 
	{
		public enum SelectionMode 
		{
			CLOSEST_TO_CAMERA,
			RANDOM
		}

		private List<Interfaces.IGameEntityBehaviour> stageEntities;
		private EntityManager entityManager;
		private SyvoTra.MobileTouchCamera touchCamera;

		public GetEntityHelper(EntityManager entityManager, SyvoTra.MobileTouchCamera camera)
		{
			this.entityManager = entityManager;
			this.touchCamera = camera;
			this.stageEntities = new List<Interfaces.IGameEntityBehaviour>(20);
		}

		public Interfaces.IGameEntityBehaviour GetEntity(Data.EntityType filter, SelectionMode mode)
		{
			GetEntities();
			FilterEntities(filter);

			Interfaces.IGameEntityBehaviour entity = null;
			switch (mode)
			{
			case SelectionMode.CLOSEST_TO_CAMERA:
				entity = GetEntityClosestToCamera();
				break;
			case SelectionMode.RANDOM:
				entity = GetEntityRandom();
				break;
			}

			return entity;
		}

		private void GetEntities()
		{
			stageEntities.Clear();
			entityManager.GetEntitiesOnBoard<Interfaces.IGameEntityBehaviour>(ref stageEntities);
		}

		private void FilterEntities(Data.EntityType filter)
		{
			// Iterating backwards lets RemoveAt drop items without shifting entries not yet
			// visited.
			int index = stageEntities.Count-1;
			if (index <0)
			{
				return;
			}

			for (int i = index; i >= 0; i--)
			{
				var type = stageEntities[i].Data.Type;
				var keep = true;
				// An empty filter group accepts any entity. Otherwise the entity's flags for that
				// group must be fully contained in the filter's flags.
				keep &= Data.EntityTypeHelper.GetBaseType(filter) == 0 || Data.EntityTypeHelper.HasTag(filter.GetBaseType(), type.GetBaseType());
				keep &= Data.EntityTypeHelper.GetProductionType(filter) == 0 || Data.EntityTypeHelper.HasTag(filter.GetProductionType(), type.GetProductionType());
				keep &= Data.EntityTypeHelper.GetSizeType(filter) == 0 || Data.EntityTypeHelper.HasTag(filter.GetSizeType(), type.GetSizeType());

				if (!keep)
				{
					stageEntities.RemoveAt(i);
				}
			}
		}

		private Interfaces.IGameEntityBehaviour GetEntityClosestToCamera()
		{
			Interfaces.IGameEntityBehaviour closest = null;

			var camPos = touchCamera.focusPoint.position;
			var closestDist = Mathf.Infinity;
			foreach (var entity in stageEntities)
			{
				// Squared distance is enough for ordering. The strict comparison keeps the first
				// of equal candidates, and an empty list returns null.
				var dist = (entity.transform.position - camPos).sqrMagnitude;

				if(dist < closestDist)
				{
					closest = entity;
					closestDist = dist;
				}
			}


			return closest;
		}

		private Interfaces.IGameEntityBehaviour GetEntityRandom()
		{
			if (stageEntities.Count == 0)
			{
				return null;
			}

			// The integer Range excludes its upper bound, so the index is always 0 to Count - 1.
			var index = UnityEngine.Random.Range(0, stageEntities.Count);
			return stageEntities[index];
		}
	}
}
