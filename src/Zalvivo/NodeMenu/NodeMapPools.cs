/*
 * Creates three child holder objects under this one, each with its own pool of up to 50 stars, 6
 * flying star animations or 16 puzzles. Each pool is filled in Awake before any Spawn call. The
 * spawn methods take an object from a pool and move it under the given parent. Only puzzles are
 * also snapped to the parent's origin; callers place stars and star animations themselves.
 */
using SollaVik;
using UnityEngine;

namespace Zalvivo.NodeMenu
{
    public class NodeMapPools : MonoBehaviour
    {
        [SerializeField] private GameObject starPrefab;
        [SerializeField] private GameObject starAnimPrefab;
        [SerializeField] private GameObject puzzlePrefab;

        private ObjectPool<GameObject> starPool;
        private ObjectPool<GameObject> starAnimPool;
        private ObjectPool<GameObject> puzzlePool;

        private Transform starParent;
        private Transform starAnimParent;
        private Transform puzzleParent;

        private void Awake()
        {
            // Holder objects keep the pooled instances grouped under this map object.
            starParent = GOAssembler.Create().SetName("StarPool").SetParent(transform).transform;
            starAnimParent = GOAssembler.Create().SetName("StarAnimPool").SetParent(transform).transform;
            puzzleParent = GOAssembler.Create().SetName("PuzzlePool").SetParent(transform).transform;

            starPool = new ObjectPool<GameObject>(starParent, starPrefab, 50);
            starPool.Fill();

            starAnimPool = new ObjectPool<GameObject>(starAnimParent, starAnimPrefab, 6);
            starAnimPool.Fill();

            puzzlePool = new ObjectPool<GameObject>(puzzleParent, puzzlePrefab, 16);
            puzzlePool.Fill();
        }

        public GameObject SpawnStar(Transform parent)
        {
            GameObject obj = null;
            starPool.Spawn(ref obj);
            obj.transform.parent = parent;
            return obj;
        }

        public GameObject SpawnStarAnim(Transform parent)
        {
            GameObject obj = null;
            starAnimPool.Spawn(ref obj);
            obj.transform.parent = parent;
            return obj;
        }

        public GameObject SpawnPuzzle(Transform parent)
        {
            GameObject obj = null;
            puzzlePool.Spawn(ref obj);
            obj.transform.parent = parent;
            // Only puzzles are reset to the parent's origin; the other spawns keep their old
            // position until the caller moves them.
            obj.transform.localPosition = Vector3.zero;
            return obj;
        }
    }
}
