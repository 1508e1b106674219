/*
 * Shows build and connect buttons around the selected circuit entity, then carries out the build,
 * connect, delete and move actions that come back from them. It works through the Messenger bus.
 * The constructor subscribes to selection, level, cable, size, delete and add messages. Handlers
 * dispatch commands and queries, and read answers such as currency amounts back from the reused
 * message objects. SelectEntity decides which neighbouring cells get a button, and
 * ShowCableConnectButton spawns each one from the pool, which level loading prepares. Moving
 * stores the entity in a field, hooks the level update until the pointer is released, and checks
 * each target cell with a per-type coordinate verifier.
 */
namespace Zalvivo.Managers
{
	using SollaVik;
	using Zalvivo.Behaviours.Entities;
	using Zalvivo.Data;
	using Zalvivo.Grids;
	using Zalvivo.Helpers;
	using Zalvivo.Interfaces;
	using Zalvivo.Sim;
	using Zalvivo.Utils;
	using UnityEngine;

	public class EntityConstruction
	{
		/// <summary>
		/// Static, so it is shared by every instance. It collects the entities that received a
		/// CONNECT button, and is cleared on deselection and on level unloading.
		/// </summary>
		private static System.Collections.Generic.List<IGameEntityBehaviour> hasConnectedIcon = new System.Collections.Generic.List<IGameEntityBehaviour>();

		/// <summary>
		/// Maps a mesh index to a yaw in degrees for SetMeshAndRotation. An index not in the table
		/// gets a rotation of 0.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, float> meshRotationIndex;
		private ModuleRefs modules;
		/// <summary>
		/// The entity being built or moved, or the one OnAddEntity spawned last. CreateEntity and
		/// PrepareMoving set it, and OnPointerUp clears it.
		/// </summary>
		private IGameEntityBehaviour entity;
		/// <summary>
		/// True only between PrepareMoving and OnPointerUp or EndMoving. OnUpdate does nothing
		/// while it is false.
		/// </summary>
		private bool moving = false;
		/// <summary>
		/// Chosen by SetCoordVerifier for the entity's type. It keeps its old value when the entity
		/// has none of the checked tags.
		/// </summary>
		private System.Predicate<Point> verifyCoord;

		private Material addMaterial;
		private Material connectMaterial;
		private Material connectDisabledMat;
		private Material connectGlowMaterial;
		private Material noResourcesMaterial;
		private ObjectPool<GameObject> editButtons;
		private GOAssembler editBtnPrefab;

		private ConnectionManager connectionMan;

		/// <summary>
		/// These message objects are reused for each dispatch, so every field a handler reads must
		/// be reset before sending.
		/// </summary>
		private CConnectEntity connectEntity = new CConnectEntity();
		private QCurrencyAvailable currencyAvailable = new QCurrencyAvailable();
		private CUpdateCurrency updateCurrency = new CUpdateCurrency();
		private NDeletedEntity entityDeleted = new NDeletedEntity();
		private CDeselectEntity deselectEntity = new CDeselectEntity();
		private CAddEntity addEntity = new CAddEntity();


		public EntityConstruction(Transform parent)
		{
			// Selection and setup arrive only through these listeners. Until NSetupComplete sets
			// modules, handlers that touch the grid or entities cannot run.
			Messenger.AddListener<NSelectedEntity>(OnSelectedEntity);
			Messenger.AddListener<NDeselectedEntity>(OnDeselectedEntity);
			Messenger.AddListener<NLevelLoading>(OnLevelLoading);
			Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
			Messenger.AddListener<CConnectCable>(OnConnectCable);
			Messenger.AddListener<CSetEntityBuildSize>(OnSetEntitySize);
			Messenger.AddListener<CDeleteEntity>(OnDeleteEntity);
			Messenger.AddListener<CAddEntity>(OnAddEntity);
			Messenger.AddListener<NSetupComplete>(OnSetupComplete);

			meshRotationIndex = new System.Collections.Generic.Dictionary<int, float>();
			meshRotationIndex.Add(0, 0);
			meshRotationIndex.Add(5, 0);
			meshRotationIndex.Add(10, 90);
			meshRotationIndex.Add(4, 0);
			meshRotationIndex.Add(8, 90);
			meshRotationIndex.Add(1, 180);
			meshRotationIndex.Add(2, 270);
			meshRotationIndex.Add(12, -45);
			meshRotationIndex.Add(9, 45);
			meshRotationIndex.Add(3, -45);
			meshRotationIndex.Add(6, 45);

			// The pool starts without a prefab. OnLevelLoading gives the inactive template its
			// mesh and collider once the cell size is known.
			Transform editButtonsParent = GOAssembler.Create().SetName("EditButtons").SetParent(parent).transform;
			editBtnPrefab = GOAssembler.Create()
				.SetName("EditButton")
				.SetParent(parent)
				.SetActive(false)
				.SetLayer("Default")
				.AddComponent<CableConnector>();

			addMaterial = ResourceManager.LoadMaterial("CableAdd");
			connectMaterial = ResourceManager.LoadMaterial("CableConnect");
			connectDisabledMat = ResourceManager.LoadMaterial("CableConnectDisabled");
			connectGlowMaterial = ResourceManager.LoadMaterial("CableConnectGlow");
			noResourcesMaterial = ResourceManager.LoadMaterial("CableEmpty");
			editButtons = new ObjectPool<GameObject>(editButtonsParent);
		}

		private Zalvivo.Grids.Grid Grid() { return modules.level.Grid; }

		public static System.Collections.Generic.List<IGameEntityBehaviour> HasConnectedIcon { get { return hasConnectedIcon; } }

		private static EntityType entitySize = EntityType.SMALL;
		public static EntityType EntitySize
		{
			get { return entitySize; }
			private set { entitySize = value; }
		}

		/// <summary>
		/// Provides the module references that Grid(), connectionMan and all entity lookups depend
		/// on.
		/// </summary>
		private void OnSetupComplete(NSetupComplete msg)
		{
			modules = msg.modules;
			connectionMan = msg.modules.connectionManager;
		}

		private void OnLevelUnloading(NLevelUnloading msg)
		{
			hasConnectedIcon.Clear();
			editButtons.Reset();
		}

		public void Dispose()
		{

		}

		private void OnDeselectedEntity(NDeselectedEntity msg)
		{
			// Clears the list, restores every notification icon to full alpha, and recycles all
			// edit buttons.
			hasConnectedIcon.Clear();

			var m = new CSetNotificationIconAlpha();
			m.updateAll = true;
			m.reset = true;
			m.alpha = 1f;
			Messenger.Dispatch(m);

			editButtons.Reset();
		}

		/// <summary>
		/// Changing the build size re-runs SelectEntity on the current circuit selection, so the
		/// ADD buttons' materials and types match the new size.
		/// </summary>
		private void OnSetEntitySize(CSetEntityBuildSize msg)
		{
			EntitySize = msg.size;

			var entity = EntitySelector.CurrentlySelected as ICircuitEntityBehaviour;
			if (entity != null)
			{
				SelectEntity(entity);
			}
		}

		private void OnSelectedEntity(NSelectedEntity msg)
		{
			SelectEntity(msg.entity as ICircuitEntityBehaviour);

			// Selecting a cable switches the build size to that cable's size, but only when
			// currency of the matching size is available. The query's amount is read back after
			// Dispatch.
			if (EntityTypeHelper.IsType(msg.entity.Data.Type, EntityType.CABLE))
			{
				var m = new QCurrencyAvailable { type = CurrencyType.DEFAULT.SetSameSizeAs(msg.entity.Data.Type) };
				Messenger.Dispatch(m);

				if (m.amount > 0)
				{
					var m2 = new CSetEntityBuildSize { size = msg.entity.Data.Type.GetSizeType() };
					Messenger.Dispatch(m2);
				}
			}
		}

		/// <summary>
		/// Fades to 0.3 alpha the icons of entities at five cells offset right and down from the
		/// entity. This keeps them from covering the buttons near it.
		/// </summary>
		private void FadeIconsAround(IGameEntityBehaviour entity)
		{
			if (entity == null) return;

			var coords = new System.Collections.Generic.List<Point>(1)
			{
				entity.Data.Coord + Point.right,
				entity.Data.Coord + Point.down,
				entity.Data.Coord + Point.down + Point.right,
				entity.Data.Coord + Point.down + Point.right + Point.right,
				entity.Data.Coord + Point.down + Point.down + Point.right
			};
			
			for (int i = 0, len = coords.Count; i < len; i++)
			{
				var coord = coords[i];
				IGameEntityBehaviour iEntity;
				if (modules.entities.GetEntityAt<IGameEntityBehaviour>(coord, out iEntity))
				{
					// A lookup at an offset can return an entity whose coordinate equals the
					// selected one. That entity is skipped so its own icon is not faded.
					if (iEntity.Data.Coord == entity.Data.Coord) { continue; }
					var m = new CSetNotificationIconAlpha();
					m.entity = iEntity;
					m.alpha= 0.3f;
					Messenger.Dispatch(m);
				}
			}
		}

		/// <summary>
		/// Resets icons and buttons, then narrows the four orthogonal neighbours to the cells that
		/// can take a button. Each remaining cell gets ADD when empty, or CONNECT (plus a glow
		/// CUSTOM button for matching cable sizes) when it holds a circuit entity with free
		/// connections.
		/// </summary>
		private void SelectEntity(ICircuitEntityBehaviour selected)
		{
			if (selected == null)
				return;


			var m = new CSetNotificationIconAlpha();
			m.updateAll = true;
			m.reset = true;
			m.alpha = 1f;

			Messenger.Dispatch(m);

			FadeIconsAround(selected);

			editButtons.Reset();

			System.Collections.Generic.List<Point> coords = new System.Collections.Generic.List<Point>(4)
			{
				selected.Data.Coord + Point.up,
				selected.Data.Coord + Point.right,
				selected.Data.Coord + Point.down,
				selected.Data.Coord + Point.left
			};

			// Each existing connection that matches an orthogonal offset is removed from the
			// candidates and counted. A duplicate offset is counted only once, because Remove
			// succeeds only the first time.
			int connectionCtr = 0;
			foreach (var c in selected.Data.Connections)
			{
				if (coords.Remove(selected.Data.Coord + c))
				{
					connectionCtr++;
				}
			}
			
			// remove
			for (int i = coords.Count - 1; i >= 0; i--)
			{
				var coord = coords[i];
				// Drops cells outside the grid, and occupied cells whose occupant is not a circuit
				// entity.
				if (!Grid().PointWithinGrid(coord))
				{
					coords.Remove(coord);
				}
				else if (!Grid().CoordIsFree(coord))
				{
					ICircuitEntityBehaviour entity;
					if (!modules.entities.GetEntityAt(coord, out entity))
					{
						coords.Remove(coord);
					}
				}
			}

			// remove broken entities
			for (int i = coords.Count - 1; i >= 0; i--)
			{
				var coord = coords[i];
				ICircuitEntityBehaviour entity;
				if (modules.entities.GetEntityAt<ICircuitEntityBehaviour>(coord, out entity))
				{
					if (TagsUtil.HasTag(entity.Data.Tags, EntityTags.BROKEN))
					{
						coords.Remove(coord);
					}
				}
			}


			// Cables accept 2 connections and everything else 4. For example, a cable already
			// linked up and down gets no buttons at all.
			int maxConnections = 4;
			if (selected is CableBehaviour)
			{
				maxConnections = 2;
			}

			if (connectionCtr >= maxConnections)
				return;

			for (int i = 0; i < coords.Count; i++)
			{
				var coord = coords[i];
				ICircuitEntityBehaviour entity;
				// if entity exist at this empty coord
				if (modules.entities.GetEntityAt<ICircuitEntityBehaviour>(coord, out entity))
				{
					bool breakLoop = false;
					// A breadth-first walk over the neighbour's cable chain. If it reaches the
					// selected cable, connecting would close a loop, so the cell is skipped. The
					// walk stops at the first non-cable it takes from the queue.
					if((selected.Data.Type.IsType(EntityType.CABLE) && entity.Data.Type.IsType(EntityType.CABLE)))
					{
						// check if selected is already in a chain with the cables built here
						var list = new System.Collections.Generic.List<ICircuitEntityBehaviour>();
						list.Add(entity);
						var entityMarkList = new System.Collections.Generic.List<ICircuitEntityBehaviour>();

						while (list.Count > 0)
						{
							var e = list[0];
							if (!e.Data.Type.IsType(EntityType.CABLE))
								break;

							if (e == selected)
							{
								breakLoop = true;
								break;
							}

							list.RemoveAt(0);
							entityMarkList.Add(e);
							foreach (var c in e.Connections)
							{
								if (!entityMarkList.Contains(c) && !list.Contains(c))
								{
									list.Add(c);
								}
							}
						}
					}

					if (breakLoop)
						continue;
					
					// if not full
					var max = !IsType(entity, EntityType.CABLE) ? 4 : 2;
					// The neighbour's free connection slots are counted by NumConnections, which
					// treats a zero Point as an empty slot.
					if (NumConnections(entity) < max)
					{
						// Hides the neighbour's icon so it does not overlap the CONNECT button
						// placed on its cell.
						m = new CSetNotificationIconAlpha();
						m.entity = entity;
						m.alpha = 0f;
						Messenger.Dispatch(m);

						ShowCableConnectButton(coord, GenericStatus.CONNECT, entity, selected);

						var isValidCableConnection = true;
						if (entity.Data.Type.GetBaseType() == EntityType.CABLE && selected.Data.Type.GetBaseType() == EntityType.CABLE)
						{
							if (entity.Data.Type.GetSizeType() != selected.Data.Type.GetSizeType())
							{
								isValidCableConnection = false;
							}
						}

						if (isValidCableConnection)
						{
							ShowCableConnectButton(coord, GenericStatus.CUSTOM, entity, selected);
						}
					}
				}
				// if entity NOT exist at this empty coord, add
				else
				{
					// Passes the out value from the failed lookup. ShowCableConnectButton treats a
					// null entity as an empty cell and derives the build type from EntitySize.
					ShowCableConnectButton(coord, GenericStatus.ADD, entity, selected);
				}
			}
		}

		/// <summary>
		/// Counts the non-zero offsets in Connections. For example, offsets {(0,1), (0,0), (1,0)}
		/// give 2.
		/// </summary>
		private int NumConnections(ICircuitEntityBehaviour entity)
		{
			int count = 0;
			foreach (var c in entity.Data.Connections)
			{
				count += c != Point.zero ? 1 : 0;
			}
			return count;
		}

		/// <summary>
		/// Spawns one pooled button at coord, facing the owner, with a material chosen by mode and
		/// validity. If Spawn fails because the pool is exhausted, no button appears.
		/// </summary>
		public void ShowCableConnectButton(Point coord, GenericStatus mode, ICircuitEntityBehaviour entity, ICircuitEntityBehaviour owner)
		{
			// Only the sign of each axis matters. For example, a coord one step along +x from the
			// owner gives dif (-1,0), so the rotation is 90. A zero dif leaves 0.
			var dif = (Vector2)(owner.Data.Coord - coord);
			float rot = 0f;
			if (dif.y < 0)
			{
				rot = 0f;
			}
			else if (dif.x < 0)
			{
				rot = 90f;
			}
			else if (dif.y > 0)
			{
				rot = 180f;
			}
			else if (dif.x > 0)
			{
				rot = 270f;
			}

			EntityType type;
			if (entity == null)
			{
				// An empty cell shows what would be built. With the default size that is a
				// transformer, and with any other size a cable of that size.
				type = EntitySize.SetBaseType(EntitySize.GetSizeType() == EntityType.SIZE_DEFAULT ? EntityType.TRANSFORMER : EntityType.CABLE);
			}
			else
			{
				type = entity.Data.Type;
			}

			// determine validity if not same type is highlighted
			bool isValid = true;
			// Only cable-to-cable pairs of different sizes are invalid. Every other pairing keeps
			// isValid true.
			if (type.GetBaseType() == EntityType.CABLE && owner.Data.Type.GetBaseType() == EntityType.CABLE)
			{
				isValid = type.GetSizeType() == owner.Data.Type.GetSizeType();
			}
			else if (type.GetBaseType() == EntityType.TRANSFORMER && owner.Data.Type.GetBaseType() == EntityType.TRANSFORMER)
			{
				isValid = true;
			}


			Material mat = null;
			switch (mode)
			{
				case GenericStatus.ADD:
					// An ADD button always appears. Its material falls back to noResourcesMaterial
					// when currency is missing or the sizes don't match.
					mat = (CanAfford() && isValid) ? addMaterial : noResourcesMaterial;
					break;

				case GenericStatus.CONNECT:
					mat = connectMaterial;

					// colorize different when invalid type is inputted
					if (owner.Data.Type.GetBaseType() == EntityType.CABLE && entity.Data.Type.GetBaseType() == EntityType.CABLE)
					{
						if (owner.Data.Type.GetSizeType() != entity.Data.Type.GetSizeType())
						{
							mat = connectDisabledMat;
						}
					}
					break;

				case GenericStatus.CUSTOM:
					mat = connectGlowMaterial;
					break;
			}

			GameObject btn = null;
			if (editButtons.Spawn(ref btn))
			{
				var position = Vector3.zero;
				var btnScale = Vector3.one;
				var boxColScale = new Vector3(1f, 0.02f, 1f);
				var boxColOffset = Vector3.zero;
				Grid().ConvertRealCoordToWorldSpace(coord.x, coord.y, ref position);

				// CONNECT buttons sit higher and get a taller, wider collider. The entity is
				// recorded in HasConnectedIcon.
				if (mode == GenericStatus.CONNECT)
				{
					position.y += 0.25f;
					boxColOffset = new Vector3(0f, -0.1f, 0f);
					boxColScale = new Vector3(1.1f, 0.25f, 1.1f);
					HasConnectedIcon.Add(entity);
				}
				// The glow button shares the cell with a CONNECT button. It is larger and
				// unrotated, and its collider is zero-sized, so the CONNECT button's box receives
				// the clicks.
				if (mode == GenericStatus.CUSTOM)
				{
					position.y += 0.15f;
					btnScale *= 1.5f;
					rot = 0;
					boxColScale = Vector3.zero;
					boxColOffset = Vector3.zero;
				}
				// add epsilon to y pos
				position.y += 0.001f;

				// The CableConnector carries the coord, the mode and the owner. OnConnectCable
				// later receives these as msg.coord, msg.mode and msg.entity.
				GOAssembler.Modify(btn)
					.SetRotation(Quaternion.Euler(new Vector3(0f, rot, 0f)))
					.SetPosition(position)
					.SetMaterial(mat, true, UnityEngine.Rendering.ShadowCastingMode.On)
					.SetScale(btnScale)
					.GetComponent<CableConnector>(
					(cc) => {
						cc.SetCoord(coord)
							.SetMode(mode)
							.SetEntity(owner);
					})
					.SetBoxCollider(boxColScale, boxColOffset
					);
			}
		}

		private void OnDeleteEntity(CDeleteEntity msg)
		{
			Delete(msg.entity);
		}

		/// <summary>
		/// ADD builds next to msg.entity after checking currency and type rules. CONNECT links
		/// msg.entity with the entity at msg.coord in both directions.
		/// </summary>
		private void OnConnectCable(CConnectCable msg)
		{
			if (msg.mode == GenericStatus.ADD)
			{
				if (!CanAfford())
				{
					var m = new NNotEnoughCurrency();
					m.entityType = entitySize;
					m.type = CurrencyType.DEFAULT.SetSameSizeAs(entitySize);
					Messenger.Dispatch(m);
					return;
				}

				if (!ValidBuildTypes(msg.entity.Data.Type, EntitySize))
					return;

				// BUILD
				addEntity.type = EntitySize.GetBaseType() == EntityType.TRANSFORMER ? EntityType.TRANSFORMER : EntityType.CABLE.SetSizeType(EntitySize);
				addEntity.coord = msg.coord;
				addEntity.neighbour = msg.entity;
				Messenger.Dispatch(addEntity);
				// BUILD END

				if (!UIPanelEditor.inEditor)
				{
					// Outside the editor each build spends 1 unit of the currency that matches the
					// build size.
					UpdateCurrency(1, GenericStatus.SPEND, EntitySize);
				}

				// select added entity
				var msgSelect = new CSelectEntity();
				// Selects the field entity, which OnAddEntity set to the spawned entity while
				// handling addEntity above.
				msgSelect.entity = entity;
				Messenger.Dispatch(msgSelect);
			}
			else if (msg.mode == GenericStatus.CONNECT)
			{
				ICircuitEntityBehaviour entity = null;
				// Both AddRelativeCoord calls register the link, one from each side. AutoTile then
				// refreshes the meshes for the new connection.
				modules.entities.GetEntityAt(msg.coord, out entity);

				var t1 = msg.entity.Data.Type;
				var t2 = entity.Data.Type;

				// don't connect if not same type and size
				if (t1.GetBaseType() == EntityType.CABLE && t2.GetBaseType() == EntityType.CABLE)
				{
					if (t1.GetSizeType() != t2.GetSizeType())
					{
						return;
					}
				}
				
				connectionMan.AddRelativeCoord(msg.entity, msg.coord);
				connectionMan.AddRelativeCoord(entity, msg.entity.Data.Coord);
				modules.entities.AutoTile();

				Messenger.Dispatch(deselectEntity);
				connectEntity.entity = msg.entity;
				Messenger.Dispatch(connectEntity);
			}
		}

		/// <summary>
		/// Spawns, positions and links the new entity to its neighbour in both directions. Then it
		/// adds the entity's data to the level stage, re-tiles and places it on the board.
		/// </summary>
		private void OnAddEntity(CAddEntity msg)
		{
			var spawned = modules.entities.Spawn(msg.type);
			modules.entities.SetPosition(spawned, msg.coord);

			if (spawned is ICircuitEntityBehaviour && msg.neighbour != null)
			{
				connectionMan.AddRelativeCoord((spawned as ICircuitEntityBehaviour), msg.neighbour.Data.Coord);
				connectionMan.AddRelativeCoord(msg.neighbour, msg.coord);
			}

			modules.level.CurrentLevel.stage.Add(spawned.Data);
			modules.entities.AutoTile();
			modules.entities.PlaceOnBoard(spawned, msg.coord);

			entity = spawned;
		}

		/// <summary>
		/// Checks run only when the neighbour's base type equals the build type. A transformer
		/// cannot be built next to a default-size transformer, and a cable of one size cannot be
		/// built next to a cable of a different size. The else-if pairs with the inner if.
		/// </summary>
		private bool ValidBuildTypes(EntityType entityType, EntityType buildSize)
		{
			var buildType = buildSize.GetSizeType() == EntityType.SIZE_DEFAULT ? EntityType.TRANSFORMER :
				buildSize.SetBaseType(EntityType.CABLE);

			if (entityType.GetBaseType() == buildType.GetBaseType())
				if (entityType.GetSizeType() == EntityType.SIZE_DEFAULT
					&& (buildType.GetBaseType() == EntityType.TRANSFORMER))
					return false;
				else if (entityType.GetSizeType() != EntityType.SIZE_DEFAULT
					&& entityType.GetSizeType() != buildType.GetSizeType())
					return false;

			return true;
		}

		/// <summary>
		/// The query amount is zeroed first, so a stale value from an earlier dispatch cannot pass
		/// the check when no handler fills it.
		/// </summary>
		private bool CanAfford()
		{
			currencyAvailable.type = CurrencyType.DEFAULT.SetSameSizeAs(EntitySize);
			currencyAvailable.amount = 0;
			Messenger.Dispatch<QCurrencyAvailable>(currencyAvailable);
			return currencyAvailable.amount > 0;
		}

		private void UpdateCurrency(int amount, GenericStatus status, EntityType entityType)
		{
			updateCurrency.mode = status;
			updateCurrency.amount = amount;
			// The currency type keeps its previous base, and only its size is replaced with the
			// entity's size.
			updateCurrency.type = updateCurrency.type.SetSameSizeAs(entityType);
			Messenger.Dispatch(updateCurrency);
		}

		/// <summary>
		/// For circuit entities, it unlinks every connected neighbour before removing and
		/// despawning. Then it selects the first connected cable, or deselects.
		/// </summary>
		private void Delete(IGameEntityBehaviour entity)
		{
			if (entity == null)
				return;

			EntityType baseType = entity.Data.Type.GetBaseType();

			ICircuitEntityBehaviour circuitEntity = entity as ICircuitEntityBehaviour;
			if (circuitEntity != null)
			{
				var connections = circuitEntity.Data.Connections;
				ICircuitEntityBehaviour selectNext = null;
				// Keeps the first connected neighbour that is a CableBehaviour as the next
				// selection. Other neighbours reset selectNext to null.
				foreach (var c in connections)
				{
					if (!c.Equals(Point.zero) &&
						modules.entities.GetEntityAt(entity.Data.Coord + c, out selectNext))
					{
						if (selectNext is CableBehaviour)
						{
							break;
						}
						selectNext = null;
					}
				}

				// Neighbour coordinates are gathered from the non-zero offsets before the entity
				// leaves the stage, while its coordinate is still valid.
				var neighbours = new System.Collections.Generic.List<Point>(4);
				foreach (var con in circuitEntity.Data.Connections)
				{
					if (con.Equals(Point.zero)) { continue; }
					neighbours.Add(con + entity.Data.Coord);
				}

				foreach (var n in neighbours)
				{
					ICircuitEntityBehaviour neighbour;
					if (modules.entities.GetEntityAt(n, out neighbour))
					{
						connectionMan.RemoveConnection(neighbour, entity.Data.Coord);
					}
				}
				
				modules.level.CurrentLevel.stage.Remove(entity.Data);
				modules.entities.Despawn(entity);
				entityDeleted.entity = entity;
				Messenger.Dispatch(entityDeleted);
				// Deleting a producer or consumer always ends the selection. Other types move the
				// selection to the chosen cable when there is one.
				switch (baseType)
				{
					case EntityType.PRODUCER:
					case EntityType.CONSUMER:
						Messenger.Dispatch(deselectEntity);
						break;

					default:
						if (selectNext != null)
						{
							var t = selectNext.Data.Type.GetBaseType();
							if (t == EntityType.TRANSFORMER ||
								t == EntityType.CABLE)
							{
								var msgSelect = new CSelectEntity();
								msgSelect.entity = selectNext;
								Messenger.Dispatch(msgSelect);
							}
							else
							{
								Messenger.Dispatch(deselectEntity);
							}
						}
						else
						{
							Messenger.Dispatch(deselectEntity);
						}
						break;
				}
			}
			else
			{
				modules.level.CurrentLevel.stage.Remove(entity.Data);
				modules.entities.Despawn(entity);
				entityDeleted.entity = entity;
				Messenger.Dispatch(entityDeleted);
				Messenger.Dispatch(deselectEntity);
			}
		}

		/// <summary>
		/// The button prefab is built only on the first load, sized to one grid cell with its pivot
		/// at the cell centre. Each later load only recycles the buttons.
		/// </summary>
		private void OnLevelLoading(NLevelLoading msg)
		{
			if (editButtons.Prefab == null)
			{
				var width = msg.level.grid.CellWidth;
				var height = msg.level.grid.CellHeight;
				
				editBtnPrefab.SetMesh(MeshUtils.CreatePlane(width, height, 1, 1, Orientation.Horizontal, new Vector3(0.5f, 0, 0.5f)))
					.SetBoxCollider(new Vector3(width, 0.2f, height), new Vector3(0, 0.1f, 0));

				editButtons.SetPrefab(editBtnPrefab.gameObject);
				editButtons.Fill();
			}
			editButtons.Reset();
		}

		private void OnPointerDownBuild(NPointerDownBuild msg)
		{
			if (msg.key != null)
			{
				// ADD
				if (msg.key.mode == GenericStatus.ADD)
				{
					var type = msg.key.entityType;
					// Cables and consumers take the current build size. Other types are built as
					// given.
					if (msg.key.entityType == EntityType.CABLE ||
						msg.key.entityType == EntityType.CONSUMER)
					{
						type = type.SetSizeType(EntitySize);
					}
					CreateEntity(type, msg.pointerData.pointerCurrentRaycast.worldPosition);
					Messenger.AddListener<NPointerUp>(OnPointerUp);
				}
				// MOVE
				if (msg.key.mode == GenericStatus.MOVE)
				{
					PrepareMoving();
					Messenger.AddListener<NPointerUp>(OnPointerUp);
				}
				// DELETE
				if (msg.key.mode == GenericStatus.DELETE)
				{
					Delete(msg.entity as ICircuitEntityBehaviour);
					entity = null;
				}
			}
		}

		/// <summary>
		/// Restores the Entities layer and the normal collider, unhooks the update and this
		/// listener, and switches a moved entity back on.
		/// </summary>
		private void OnPointerUp(NPointerUp msg)
		{
			if (entity == null)
				return;

			D.Log("end moving");
			var go = entity.gameObject;
			GOAssembler.Modify(go).SetLayer("Entities").SetBoxCollider(new Vector3(1f, 0.1f, 1f), default(Vector3));
			modules.level.OnUpdate -= OnUpdate;
			Messenger.RemoveListener<NPointerUp>(OnPointerUp);
			if (moving)
			{
				(entity as ICircuitEntityBehaviour).Data.On = true;
				moving = false;
			}
			entity = null;
		}

		private void PrepareMoving()
		{
			GameObject go = InputSystem.InputModes.Instance.CurrentRaycastHit.transform.gameObject;
			PrepareMoving(go.GetComponent<IGameEntityBehaviour>());
		}

		/// <summary>
		/// Does the same as OnPointerUp but leaves the NPointerUp listener and the entity field
		/// untouched.
		/// </summary>
		public void EndMoving()
		{
			var go = entity.gameObject;
			GOAssembler.Modify(go).SetLayer("Entities").SetBoxCollider(new Vector3(1f, 0.1f, 1f), default(Vector3));
			modules.level.OnUpdate -= OnUpdate;
			if (moving)
			{
				(entity as ICircuitEntityBehaviour).Data.On = true;
				moving = false;
			}
		}

		/// <summary>
		/// While moving, the entity sits on the Build layer with a 16×16 collider and is switched
		/// off. OnUpdate then follows the pointer each frame.
		/// </summary>
		public void PrepareMoving(IGameEntityBehaviour entity)
		{
			if (entity == null)
				return;

			this.entity = entity;
			GOAssembler.Modify(entity.gameObject).SetLayer("Build").SetBoxCollider(new Vector3(16f, 0.1f, 16f), default(Vector3));
			SetCoordVerifier(entity);
			(entity as ICircuitEntityBehaviour).Data.On = false;
			moving = true;
			modules.level.OnUpdate += OnUpdate;
		}
		
		private void OnUpdate()
		{
			if (!moving || entity == null) return;

			Vector3 pos;
			RaycastHit hit = InputSystem.InputModes.Instance.CurrentRaycastHit;
			pos = hit.point;

			// Converts the raycast hit to a grid cell. When the cell has not changed, it returns
			// early so no position is set and no re-tile happens.
			Point realCoord = WorldPosToRealCoord(pos);
			
			if (realCoord == entity.Data.Coord)
			{
				return;
			}

			if (verifyCoord != null && verifyCoord(realCoord))
			{
				modules.entities.SetPosition(entity, realCoord);
				D.Log("set position: " + realCoord);
				modules.entities.AutoTile();
			}

		}

		private bool EntityExistsAt(Point coord)
		{
			IGameEntityBehaviour e;
			return modules.entities.GetEntityAt(coord, out e);
		}

		public IGameEntityBehaviour CreateEntity(EntityType type, Vector3 worldPos)
		{
			return CreateEntity(type, WorldPosToRealCoord(worldPos));
		}

		/// <summary>
		/// Returns null without spawning when the cell is occupied.
		/// </summary>
		public IGameEntityBehaviour CreateEntity(EntityType type, Point coord)
		{
			if (EntityExistsAt(coord))
			{
				return null;
			}

			var ent = modules.entities.Spawn<IGameEntityBehaviour>(type);
			CreateEntity(ent, coord);

			return ent;
		}

		public IGameEntityBehaviour CreateEntity(IGameEntityDefinition def, Vector3 worldPos)
		{
			return CreateEntity(def, WorldPosToRealCoord(worldPos));
		}

		public IGameEntityBehaviour CreateEntity(IGameEntityDefinition def, Point coord)
		{
			if (EntityExistsAt(coord))
			{
				return null;
			}

			var ent = modules.entities.Spawn<IGameEntityBehaviour>(def, false);
			CreateEntity(ent, coord);

			return ent;
		}

		/// <summary>
		/// Stores the entity in the field even when it is null, which clears any previous one.
		/// Connections are computed from neighbours sorted by SortEntities, before AutoTile picks
		/// the meshes.
		/// </summary>
		private void CreateEntity(IGameEntityBehaviour entity, Point coord)
		{
			this.entity = entity;
			if (entity == null)
				return;

			GOAssembler.Modify(entity.gameObject).SetLayer("Build");
			SetCoordVerifier(entity);
			modules.level.CurrentLevel.stage.Add(entity.Data);


			// start
			modules.entities.SetPosition(entity, coord);
			connectionMan.UpdateConnections(entity as ICircuitEntityBehaviour, GetSortedNeighbours);
			modules.entities.AutoTile();
			modules.entities.PlaceOnBoard(entity);
		}

		private void SetCoordVerifier(IGameEntityBehaviour entity)
		{
			// A cable check runs second, so it decides when an entity has both tags.
			if (entity.Data.Type.HasTag(EntityType.CONSUMER) ||
				entity.Data.Type.HasTag(EntityType.PRODUCER))
			{
				verifyCoord = VerifyProdConCoord;
			}

			if (entity.Data.Type.HasTag(EntityType.CABLE))
			{
				verifyCoord = VerifyCableCoord;
			}
		}

		/// <summary>
		/// A cell passes when it is empty or holds the entity being moved. Without the second case,
		/// a producer could not stay on its own cell.
		/// </summary>
		private bool VerifyProdConCoord(Point realCoord)
		{
			IGameEntityBehaviour e;
			bool isOccupied = modules.entities.GetEntityAt(realCoord.x, realCoord.y, out e);
			return !(isOccupied && e != entity);
		}

		/// <summary>
		/// Occupied cells fail. An empty cell also fails when it has more than 2 neighbours and
		/// ConnectionValidator accepts none of them.
		/// </summary>
		private bool VerifyCableCoord(Point realCoord)
		{
			IGameEntityBehaviour e;
			if (modules.entities.GetEntityAt(realCoord.x, realCoord.y, out e))
			{
				return false;
			}
			else
			{
				System.Collections.Generic.List<ICircuitEntityBehaviour> neighbours = new System.Collections.Generic.List<ICircuitEntityBehaviour>(4);
				modules.entities.GetNeighbours(realCoord, ref neighbours);
				System.Collections.Generic.List<ICircuitEntityBehaviour> filteredNeighbours = ConnectionValidator.FilterNeighbours(realCoord, neighbours);
				if (neighbours.Count > 2 && filteredNeighbours.Count == 0)
				{
					return false;
				}
			}
			return true;
		}

		private System.Collections.Generic.List<ICircuitEntityBehaviour> GetSortedNeighbours(Point coord)
		{
			System.Collections.Generic.List<ICircuitEntityBehaviour> neighbours = new System.Collections.Generic.List<ICircuitEntityBehaviour>(4);
			modules.entities.GetNeighbours(coord, ref neighbours);
			return modules.entities.SortEntities(neighbours);
		}

		/// <summary>
		/// Only a CableBehaviour at the coordinate is re-meshed. Any other occupant, or an empty
		/// cell, leaves nothing to rotate.
		/// </summary>
		public void AutoTile(Point entityCoord, int meshIndex)
		{
			CableBehaviour cable;
			modules.entities.GetEntityAt(entityCoord, out cable);

			SetMeshAndRotation(cable, meshIndex);
		}

		private void SetMeshAndRotation(ICircuitEntityBehaviour entity, int meshIndex)
		{
			if (entity == null)
				return;

			float rot = 0f;
			meshRotationIndex.TryGetValue(meshIndex, out rot);

			// Entities with a mast rotate only the mesh and the wire holder, so the root transform
			// keeps its orientation.
			var mast = entity.gameObject.GetComponent<MastAnimationBehaviour>();
			if (mast != null)
			{
				GOAssembler.Modify(mast.mesh).SetRotation(0f, rot, 0f);
				GOAssembler.Modify(entity.WireHolder.gameObject).SetRotation(0f, rot, 0f);
			}
			else
			{
				GOAssembler.Modify(entity.gameObject).SetRotation(0f, rot, 0f);
			}

			// Marks the cable ready and announces it once its rotation has been applied.
			if (entity is CableBehaviour)
			{
				var c = (entity as CableBehaviour);
				c.isReady = true;

				var msg = new NCableReady();
				msg.cable = c;
				Messenger.Dispatch(msg);
			}
		}

		/// <summary>
		/// Uses x and z, because the grid lies on the horizontal plane.
		/// </summary>
		private Point WorldPosToRealCoord(Vector3 pos)
		{
			Point coord = Point.zero;
			Grid().ConvertWorldSpaceToReal(pos.x, pos.z, ref coord);
			return coord;
		}

		private bool IsType(IGameEntityBehaviour entity, EntityType type)
		{
			return entity.Data.Type.GetBaseType() == type;
		}
	}
}
