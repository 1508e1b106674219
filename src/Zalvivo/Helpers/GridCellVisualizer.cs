/*
 * Flashes a cell-sized highlight where a tap lands on the grid. Create stores the grid and modules
 * in statics, builds the shared visualizer object on its first call, and swaps the mesh on later
 * calls. Pointer down clears a pan flag, and Update sets it while the camera drags. On pointer up
 * with no drag, the hit point is snapped to the grid, the mesh is shown, and it is hidden again
 * after 0.1 seconds.
 */
using System.Collections;
using SollaVik;
using Zalvivo.Grids;
using Zalvivo.Data;
using Zalvivo.Managers;
using Zalvivo.Utils;
using UnityEngine;
using Messenger = SollaVik.Messenger;

namespace Zalvivo.Helpers {
	public class GridCellVisualizer : MonoBehaviour {
		private MeshRenderer meshRenderer;
		private bool cameraPan;

		/// <summary>
		/// These statics are shared by every instance, and each Create call replaces the grid and
		/// modules.
		/// </summary>
		private static Grid grid;
		private static ModuleRefs modules;

		private static GOAssembler assembler;

		private void Awake() {
			Messenger.AddListener<NLevelLoaded>(OnLevelLoaded);
			Messenger.AddListener<CUnloadLevel>(OnLevelUnloaded);
			Messenger.AddListener<NPointerDown>(OnPointerDown);
			Messenger.AddListener<NPointerUp>(OnPointerUp);
		}

		private void OnLevelLoaded(NLevelLoaded msg) {
			// The renderer comes from the shared assembler's object, so Create must have run
			// before any level loads.
			meshRenderer = assembler.gameObject.GetComponent<MeshRenderer>();
			meshRenderer.enabled = false;
		}

		private void OnLevelUnloaded(CUnloadLevel msg) {
			meshRenderer.enabled = false;
		}

		private void OnPointerDown(NPointerDown msg) {
			cameraPan = false;
		}

		private void Update() {
			if (modules.mobileTouchCamera.IsDragging) {
				cameraPan = true;
			}
		}

		private void OnPointerUp(NPointerUp msg) {
			if (cameraPan) {
				return;
			}

			Vector3 p = msg.pointerData.pointerCurrentRaycast.worldPosition;

			grid.SnapWorldSpaceToGrid(p.x, p.z, ref p);
			// SnapWorldSpaceToGrid leaves y at the raycast height, so y is reset to the creation
			// height.
			p.y = 0.001f;
			assembler.SetPosition(p, false);
			meshRenderer.enabled = true;

			Run.Coroutine(Fadeout());
		}

		private IEnumerator Fadeout() {
			yield return new WaitForSeconds(0.1f);
			meshRenderer.enabled = false;
			yield return null;
		}

		public static void Create(Transform parent, Grid g, ModuleRefs mods) {
			grid = g;
			modules = mods;

			Mesh mesh = MeshUtils.CreatePlane(grid.CellWidth, grid.CellHeight, 1, 1, Orientation.Horizontal, new Vector3(0.5f, 0f, 0.5f));
			mesh.name = "GridCell";

			// Only the first call builds the object. Later calls keep its parent, name and
			// material and just replace the mesh.
			if (assembler == null) {
				assembler = GOAssembler.Create()
					.SetName("GridCellVisualizer")
					.SetParent(parent, true)
					.SetPosition(new Vector3(0f, 0.001f, 0f), false)
					.SetMaterial(ResourceManager.LoadMaterial("GridCellViz"), false)
					.AddComponent<GridCellVisualizer>();
			}
			
			assembler.SetMesh(mesh);
		}
	}
}
