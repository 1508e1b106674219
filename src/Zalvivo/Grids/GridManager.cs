/*
 * Keeps a pool of flat quad markers that are shown on grid cells and hidden again, and builds the
 * grid's own mesh object. PoolGridMarkers must run first: it builds one marker and clones it into
 * the inactive pool. ShowMarker takes the first inactive marker, places it, picks its material by
 * occupancy and moves it to the active list. HideMarkers returns every active marker to the pool.
 * CreateGridMesh is static and needs no pool.
 */
using System.Collections.Generic;
using UnityEngine;
using SollaVik;

using Zalvivo.Data;
using Zalvivo.Utils;

namespace Zalvivo.Grids
{
    public class GridManager
    {
        /// <summary>
        /// Markers only move between these two lists and are never destroyed; ShowMarker takes from
        /// the front of the inactive list and HideMarkers appends to its end.
        /// </summary>
        private List<Transform> inactiveMarkers;
        private List<Transform> activeMarkers;

        public GridManager()
        {
            inactiveMarkers = new List<Transform>();
            activeMarkers = new List<Transform>();
        }

        public void PoolGridMarkers(Transform parent, int num)
        {
            Mesh quadMesh = MeshUtils.CreatePlane(1f, 1f, 1, 1, Orientation.Horizontal, new Vector3(0.5f, 0f, 0.5f));
            quadMesh.name = "Quad";

            GameObject gridMarker = GOAssembler.Create().SetActive(false)
                .SetMaterial(Resources.Load<Material>("Materials/GridOccupied"), true)
                .SetMesh(quadMesh)
                .SetParent(parent)
                .SetName("GridMarker_00").gameObject;

            inactiveMarkers.Add(gridMarker.transform);

            // Starts at 1 because marker 00 already exists, so num of 0 or 1 still gives exactly
            // one marker.
            for (int i = 1; i < num; i++)
            {
                Transform t = GOAssembler.Instantiate(gridMarker).SetParent(parent).SetName("GridMarker_" + i.ToString("00")).transform;
                inactiveMarkers.Add(t);
            }
        }

        public void ShowMarker(Vector3 pos, bool occupied)
        {
            // The pool never grows: when it is empty, the request is logged and no marker is
            // shown.
            if (inactiveMarkers.Count == 0)
            {
                D.Log("Not enough free GridMarkers");
                return;
            }

            // The marker sits 0.001 above pos on y.
            GOAssembler.Modify(inactiveMarkers[0].gameObject).SetPosition(pos + new Vector3(0f, 0.001f, 0f))
                .SetMaterial(
                    Resources.Load<Material>(occupied ? "Materials/GridOccupied" : "Materials/GridOpen"), true)
                .SetActive(true);
            activeMarkers.Add(inactiveMarkers[0]);
            inactiveMarkers.RemoveAt(0);
        }

        public void HideMarkers()
        {
            int count = activeMarkers.Count;
            // Walks backwards so that RemoveAt(i) never shifts an entry that has not been visited
            // yet.
            for (int i = count - 1; i >= 0; i--)
            {
                activeMarkers[i].gameObject.SetActive(false);
                inactiveMarkers.Add(activeMarkers[i]);
                activeMarkers.RemoveAt(i);
            }
        }

        public static GOAssembler CreateGridMesh(Transform parent, Grid grid)
        {
            if (grid == null) return null;

            // The mesh and collider are one less than the grid size in each direction; e.g. a 10
            // by 8 grid gives a 9 by 7 plane with 9 by 7 segments and a 9 by 0 by 7 box collider.
            int width = grid.Width - 1, height = grid.Height - 1;

            Mesh gridMesh = MeshUtils.CreatePlane(width, height, width, height, Orientation.Horizontal, new Vector3(0.5f, 0f, 0.5f));

            gridMesh.name = "Grid";
            
            return GOAssembler.Create().SetName("Grid").SetParent(parent).SetLayer("Ground")
                .SetBoxCollider(new Vector3(width, 0f, height), Vector3.zero).SetMesh(gridMesh);
        }
    }

}
