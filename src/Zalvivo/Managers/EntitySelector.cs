/*
 * Runs entity selection through messages: a click dispatches a select command, the command sets
 * CurrentlySelected and dispatches a notice, and the notice draws selection faces along the outer
 * edges of the entity's tiles. Deselecting dispatches a notice that returns every face to the
 * pool. The faces come from a pool of 65 built in the constructor. Level loading resets the
 * selection and stores the grid that face placement needs, so a level must load before anything is
 * selected. The selection limit is also set through a message rather than directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Mandarin;

using Zalvivo.Data;
using Zalvivo.Utils;
using Zalvivo.Grids;
using Zalvivo.Interfaces;
using Zalvivo.Sim;

using SollaVik;

namespace Zalvivo.Managers
{

    public class EntitySelector
    {
        /// <summary>
        /// SpawnSelBox moves faces from the front of the inactive list to the end of the active
        /// list; DespawnSelBoxes moves them all back.
        /// </summary>
        private List<Transform> inactiveSelBoxes;
        private List<Transform> activeSelBoxes;
        
        /// <summary>
        /// Assigned only in OnLevelLoading and used by OnSelectedEntity to turn tile coordinates
        /// into world positions.
        /// </summary>
        private Grids.Grid grid;

        public static IGameEntityBehaviour CurrentlySelected { get; private set; }
        private static List<IGameEntityBehaviour> _limitSelectionTo;

        /// <summary>
        /// The setter does not store the value: it dispatches CLimitEntitySelect, and OnLimitSelect
        /// stores it when that message arrives. Null means no limit.
        /// </summary>
        static public List<IGameEntityBehaviour> LimitSelectionTo
        {
            get { return _limitSelectionTo; }
            set 
            {
                CLimitEntitySelect msg = new CLimitEntitySelect();
                msg.entities = value;
                Messenger.Dispatch(msg);
            }
        }


        public EntitySelector(Transform root)
        {
            // CurrentlySelected is static, so each new selector clears the selection shared by all
            // of them.
            CurrentlySelected = null;

            Messenger.AddListener<NPointerClick>(OnPointerClick); 
            Messenger.AddListener<CSelectEntity>(OnSelectEntity);
            Messenger.AddListener<NSelectedEntity>(OnSelectedEntity);
            Messenger.AddListener<NDeselectedEntity>(OnDeselectedEntity);
            Messenger.AddListener<CDeselectEntity>(OnDeselectEntity);
            Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            Messenger.AddListener<NLevelUnloading>(OnLevelUnloading);
            Messenger.AddListener<CLimitEntitySelect>(OnLimitSelect);
            
            inactiveSelBoxes = new List<Transform>();
            activeSelBoxes = new List<Transform>();

            Transform selFacesRoot = GOAssembler.Create().SetName("SelectionFaces").SetParent(root).transform;

            Mesh quadMesh = MeshUtils.CreatePlane(1f, 0.5f, 1, 1, Orientation.Vertical, new Vector3(0.5f, 0f, 0.5f));
            GameObject baseBox = GOAssembler.Create().SetName("SelectionFace_00")
                .SetActive(false)
                .SetParent(selFacesRoot)
                .SetMesh(quadMesh)
                .SetMaterial(Resources.Load<Material>("Materials/SelectionBox"), true)
                .AddComponent<Animator>(a => { a.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animations/SelectionBox"); }).gameObject;
            
            inactiveSelBoxes.Add(baseBox.transform);

            // Adds 64 copies on top of the base face, so the pool holds 65 faces.
            int max = 64;
            for (int i = 0; i < max; i++)
            {
                Transform selFace = GOAssembler.Instantiate(baseBox)
                    .SetName("SelectionFace_" + (i+1).ToString("00"))
                    .SetActive(false)
                    .SetParent(selFacesRoot).transform;
                
                inactiveSelBoxes.Add(selFace);
            }
        }

        private void OnLimitSelect(CLimitEntitySelect msg)
        {
            _limitSelectionTo = msg.entities;
        }

        private void OnSelectEntity(CSelectEntity msg)
        {
            // Runs before the limit check, so even a refused entity still clears a different
            // current selection.
            DeselectEntity(msg.entity);

            if (LimitSelectionTo != null && !LimitSelectionTo.Contains(msg.entity))
            {
                return;
            }

            CurrentlySelected = msg.entity;

            NSelectedEntity notice = new NSelectedEntity();
            notice.entity = CurrentlySelected;
            notice.type = EntityTypeHelper.GetBaseType(CurrentlySelected.Data.Type);
            Messenger.Dispatch(notice);
        }

        private void OnSelectedEntity(NSelectedEntity msg)
        {  
            if(msg.entity == null) return;

            DespawnSelBoxes();
            
            // Each tile starts with all four edge bits set (15) and clears the bit for each side
            // that touches another tile of the entity. The bits left over are outline edges. E.g.
            // for tiles (0,0) and (1,0), tile (0,0) sees offset (1,0), clears bit 2 and keeps 13;
            // tile (1,0) sees (-1,0), clears bit 8 and keeps 7.
            Point[] tiles = msg.entity.Data.Tiles;
            for (int i = 0; i < tiles.Length; i++)
            {
                Point tile = tiles[i];
                int signature = 15;
                for (int j = 0; j < tiles.Length; j++)
                {
                    if (j == i) continue;
                    Point t = tiles[j];
                    int sig = GetSignature((t.x - tile.x), (t.y - tile.y));
                    if (sig < 0) continue;
                    signature &= ~sig;
                }

                // A tile with no free edge is fully enclosed and gets no face.
                if (signature == 0) continue;

                // Tiles are offsets from the entity's Coord; adding it gives the real grid
                // coordinate.
                tile += msg.entity.Data.Coord;
                int bit = 1;
                // Bit 1<<j is tested, and j is passed to M.GetDegrees for the face's y rotation.
                for (int j = 0; j < 4; j++)
                {
                    if ((signature & bit) > 0)
                    {
                        int degrees = M.GetDegrees(j);
                        // SpawnSelBox returns null when the pool is empty; the edges left get no
                        // face.
                        Transform selBox = SpawnSelBox();
                        if (selBox == null) return;
                        // The Spawn trigger is set on each face as it is reused.
                        selBox.GetComponent<Animator>().SetTrigger("Spawn");
                        Vector3 pos = Vector3.zero;
                        grid.ConvertRealCoordToWorldSpace(tile.x, tile.y, ref pos);
                        selBox.position = pos;
                        selBox.rotation = Quaternion.Euler(0, degrees, 0);
                    }

                    bit *= 2;
                }
            }
        }

        private Transform SpawnSelBox()
        {
            if (inactiveSelBoxes.Count == 0) return null;

            // The new face will sit at the current end of the active list.
            int idx = activeSelBoxes.Count;

            activeSelBoxes.Add(inactiveSelBoxes[0]);
            inactiveSelBoxes.RemoveAt(0);

            activeSelBoxes[idx].gameObject.SetActive(true);
            return activeSelBoxes[idx];
        }

        private void DespawnSelBoxes()
        {
            int count = activeSelBoxes.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                Transform selBox = activeSelBoxes[i];
                selBox.gameObject.SetActive(false);
                // Faces returned to the pool are also moved back to the origin.
                selBox.position = Vector3.zero;
                inactiveSelBoxes.Add(selBox);
                activeSelBoxes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Maps a unit offset to an edge bit: (0,1) gives 1, (1,0) gives 2, (0,-1) gives 4, (-1,0)
        /// gives 8. Diagonal, distant or zero offsets give -1, which the caller skips.
        /// </summary>
        private int GetSignature(int x, int y)
        {
            if (x == 0 && y == 1) return 1;
            if (x == 1 && y == 0) return 2;
            if (x == 0 && y == -1) return 4;
            if (x == -1 && y == 0) return 8;

            return -1;
        }

        private void OnDeselectedEntity(NDeselectedEntity msg)
        {
            DespawnSelBoxes();
        }

        /// <summary>
        /// The notice carries the entity that was selected before it is cleared, and
        /// OnDeselectedEntity reacts to that notice by despawning the faces.
        /// </summary>
        private void OnDeselectEntity(CDeselectEntity msg)
        {
            NDeselectedEntity notice = new NDeselectedEntity();
            notice.entity = CurrentlySelected;
            CurrentlySelected = null;
            Messenger.Dispatch(notice);
        }

        private void OnLevelLoading(NLevelLoading msg)
        {
            // The selection and limit are reset silently: no deselect notice is dispatched here.
            _limitSelectionTo = null;
            CurrentlySelected = null;
            grid = msg.level.grid;
        }

        private void OnLevelUnloading(NLevelUnloading msg)
        {
            DespawnSelBoxes();
        }

        private void DeselectEntity(IGameEntityBehaviour entity)
        {
            // Nothing is sent when entity already is the selection or when nothing is selected.
            if (entity != CurrentlySelected && CurrentlySelected != null)
            {
                Messenger.Dispatch<CDeselectEntity>(new CDeselectEntity());
            }
        }

        private void OnPointerClick(NPointerClick msg)
        {
            // A click on empty space or the Ground layer counts as clicking away and deselects,
            // unless msg.entity is the current selection.
            if (msg.gameObject == null || msg.gameObject.layer == LayerMask.NameToLayer("Ground"))
            {
                DeselectEntity(msg.entity);
                return;
            }
            
            // On other layers, only a click that carries an entity selects; byUser marks it as
            // user-driven.
            if (msg.entity != null)
            {
                CSelectEntity select = new CSelectEntity();
                select.entity = msg.entity;
                select.byUser = true;
                Messenger.Dispatch(select);
            }
        }

        public void Dispose()
        {
        }
    }
}
