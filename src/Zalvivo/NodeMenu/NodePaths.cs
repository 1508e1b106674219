/*
 * Power line meshes under one parent. Init has to run first: it collects their renderers and mesh
 * filters. Enable and Disable swap the material and paint every vertex in the given color. Animate
 * scrolls the material's texture offset each frame.
 */
using UnityEngine;

namespace Zalvivo.NodeMenu {
    [System.Serializable]
    public class NodePaths {
        [SerializeField] private Material materialActive;
        [SerializeField] private Material materialDeactive;
        [SerializeField] private Transform linesParent;
        [SerializeField, Range(0, 10)] private float speed;

        private MeshRenderer[] renderers;
        private MeshFilter[] meshes;

        public void Init()
        {
            renderers = linesParent.GetComponentsInChildren<MeshRenderer>();
            // Renderers and filters are paired by index, so each line child is expected to carry
            // both components in the same order.
            meshes = linesParent.GetComponentsInChildren<MeshFilter>();
        }

        public void Enable(Color32 color)
        {
            SetPaths(color, materialActive);
        }

        public void Disable(Color32 color)
        {
            SetPaths(color, materialDeactive);
        }

        public void Animate()
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                // Editing sharedMaterial changes the material for every renderer that uses it, not
                // just this one.
                r.sharedMaterial.mainTextureOffset -= Vector2.right * Time.deltaTime * speed;
            }
        }
        
        private void SetPaths(Color32 color, Material material)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                var r = renderers[i];
                var m = meshes[i];
                r.sharedMaterial = material;
                // Colors go into sharedMesh, so any other filter using that mesh shows them too.
                SetVertexColors(m.sharedMesh, color);
            }
        }

        private void SetVertexColors(Mesh mesh, Color32 color)
        {
            var cols = new Color32[mesh.vertexCount];
            for (int i = 0; i < mesh.vertexCount; i++)
                cols[i] = color;
            mesh.colors32 = cols;
        }
    }
}
