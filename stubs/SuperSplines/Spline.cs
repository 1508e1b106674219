// Stand-in for SuperSplines (Spline, SplineMesh, SuperSplines.SplineNode): a spline keeps its node objects; the mesh along it is art and is not built.
using System.Collections.Generic;
using SuperSplines;
using UnityEngine;

public class Spline : MonoBehaviour {
	public enum InterpolationMode {
		Bezier,
		Linear
	}

	public enum RotationMode {
		None,
		Tangent
	}

	public InterpolationMode interpolationMode;
	public RotationMode rotationMode;

	[SerializeField]
	private List<SplineNode> splineNodes = new List<SplineNode>();

	public SplineNode[] SplineNodes { get { return splineNodes.ToArray(); } }

	/// <summary>Creates a node object (unparented) and appends it to the spline.</summary>
	public GameObject AddSplineNode() {
		var go = new GameObject("SplineNode");
		splineNodes.Add(go.AddComponent<SplineNode>());
		return go;
	}
}

public class SplineMesh : MonoBehaviour {
	public Spline spline;
	public Mesh baseMesh;
	public Vector2 xyScale;
	public int segmentCount;
}

namespace SuperSplines {
	public class SplineNode : MonoBehaviour {
		/// <summary>The node's world position.</summary>
		public Vector3 Position {
			get { return transform.position; }
			set { transform.position = value; }
		}
	}
}
