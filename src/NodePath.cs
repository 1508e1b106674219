/*
 * Paints every vertex of this object's mesh in the current color of the node button two parents
 * up, or of the gate there when no button is found, a tenth of a second after start.
 */
using System.Collections;
using UnityEngine;

public class NodePath : MonoBehaviour {
    private void Start()
    {
        StartCoroutine(SetVertColDelayed());
    }

    IEnumerator SetVertColDelayed() {
        yield return new WaitForSeconds(0.1f);
        SetVertexColors();
    }

    private void SetVertexColors()
    {
        var col = new Color32(255, 255, 255, 255);
        

        var node = transform.parent.parent.GetComponent<Zalvivo.NodeMenu.NodeButtonBehaviour>();
        if (node == null) {
            var gate = transform.parent.parent.GetComponent<Zalvivo.NodeMenu.NodeGateBehaviour>();
            col = gate.GetColor();
        }
        else
        {
            col = node.GetColor();
        }

        // Reading MeshFilter.mesh gives this object its own mesh instance, so the new colors do
        // not reach other objects that share the mesh asset.
        var mesh = GetComponent<MeshFilter>().mesh;
        var cols = new Color32[mesh.vertexCount];
        for (int i = 0; i < mesh.vertexCount; i++)
            cols[i] = col;
        mesh.colors32 = cols;
    }
}
