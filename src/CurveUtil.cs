/*
 * Draws cables and curves onto a GameObject in two ways: it either feeds sampled points into a
 * LineRenderer, or it drives a Spline whose SplineMesh sweeps a box mesh along it. Each Draw
 * method looks up the components it needs and adds and configures them only when they are missing.
 * The first call therefore sets a GameObject up, and later calls only move its points.
 * CalculateQuadraticBezierPoints supplies the sampled points for DrawQuadraticBezier and can also
 * be called on its own.
 */
using SollaVik;
using Zalvivo.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
public class CurveUtil {
    public CurveUtil() {
    }
    /// <summary>
    /// Repeated calls reuse the existing LineRenderer and reset its vertex count, so the same
    /// object can be redrawn with a different numSteps.
    /// </summary>
    public static void DrawQuadraticBezier(GameObject go, Vector3 startPoint, Vector3 endPoint, Vector3 controlPoint, int numSteps = 10) {
        var points = CalculateQuadraticBezierPoints(startPoint, endPoint, controlPoint, numSteps);
        var lineRenderer = go.GetComponent<LineRenderer>();
        if (lineRenderer == null) {
            lineRenderer = go.AddComponent<LineRenderer>();
        }
        lineRenderer.SetVertexCount(points.Count);
        for (var i = 0; i < points.Count; i++) {
            // This is where the points are set one by one to the LineRenderer
            // component.
            lineRenderer.SetPosition(i, points[i]);
        }
    }

    public static void DrawLine(GameObject go, Vector3 startPoint, Vector3 endPoint) {
        // A straight line needs only its two end points, so no sampling is done here.
        var points = new List<Vector3>(new[] { startPoint, endPoint });
        var lineRenderer = go.GetComponent<LineRenderer>();
        if (lineRenderer == null) {
            lineRenderer = go.AddComponent<LineRenderer>();
        }
        lineRenderer.SetVertexCount(points.Count);
        for (var i = 0; i < points.Count; i++) {
            // This is where the points are set one by one to the LineRenderer
            // component.
            lineRenderer.SetPosition(i, points[i]);
        }
    }

    /// <summary>
    /// Samples numSteps points from startPoint to endPoint, both ends included, and returns them in
    /// order along the curve.
    /// </summary>
    public static List<Vector3> CalculateQuadraticBezierPoints(Vector3 startPoint, Vector3 endPoint, Vector3 controlPoint, int numSteps = 10) {
        var curve = new List<Vector3>();
        var point = new Vector3();
        // Dividing by numSteps - 1 rather than numSteps makes the last sample land at t = 1, so
        // the curve ends exactly on endPoint; for example, numSteps 3 gives t = 0, 0.5 and 1.
        var oneBySegments = (1f / (numSteps - 1));
        for (var i = 0; i < numSteps; i++) {
            var t = oneBySegments * i;
            // This formula can be found at:
            //
            // http://en.wikipedia.org/wiki/B%C3%A9zier_curve#Quadratic_curves
            var a = Mathf.Pow((1.0f - t), 2);
            // The three weights sum to 1 for every t; at t = 0.5 they are 0.25, 0.5 and 0.25, so
            // the midpoint is pulled halfway toward controlPoint.
            var bt = (1.0f - t) * 2 * t;
            var c = t * t;

            point.x = a * startPoint.x + bt * controlPoint.x + c * endPoint.x;
            point.y = a * startPoint.y + bt * controlPoint.y + c * endPoint.y;
            point.z = a * startPoint.z + bt * controlPoint.z + c * endPoint.z;
            // point is a struct, so Add stores a copy and later iterations do not alter entries
            // already in the list.
            curve.Add(point);
        }
        return curve;
    }

    /// <summary>
    /// Draws a sagging cable as a four-node Bezier spline; numSteps and scale are applied only when
    /// the components are first created, so later calls on the same object ignore them and only
    /// move the nodes.
    /// </summary>
    public static void DrawSpline(GameObject go, Vector3 startPoint, Vector3 endPoint, float yDrop = -0.1f, int numSteps = 10, float scale = 0.02f) {
        var spline = go.GetComponent<Spline>();
        var splineMesh = go.GetComponent<SplineMesh>();

        // Setup is keyed on the Spline alone, so an existing Spline must already hold at least
        // four nodes or the indexing below fails.
        if (spline == null) {
            spline = go.AddComponent<Spline>();
            spline.interpolationMode = Spline.InterpolationMode.Bezier;
            spline.rotationMode = Spline.RotationMode.Tangent;
            for (int i = 0; i < 4; i++) {
                GameObject s = spline.AddSplineNode();
                s.name = "000" + i;
                // Each node is parented under go with an identity local transform and is then
                // moved by the position assignments below.
                s.transform.parent = go.transform;
                s.transform.localPosition = Vector3.zero;
                s.transform.localEulerAngles = Vector3.zero;
                s.transform.localScale = Vector3.one;
            }
            go.AddComponent<MeshRenderer>();

            GOAssembler.Modify(go).SetMaterial(ResourceManager.LoadMaterial("PowerlineWireSpline"), true, ShadowCastingMode.On);
            splineMesh = go.AddComponent<SplineMesh>();
            splineMesh.spline = spline;
            splineMesh.baseMesh = ResourceManager.LoadMesh("CableWireBox");
            splineMesh.xyScale = new Vector2(scale, scale);
            splineMesh.segmentCount = numSteps;
        }

        var dist = endPoint - startPoint;
        var node = spline.SplineNodes[0];
        node.Position = startPoint;    // start point

        node = spline.SplineNodes[1]; // control point 1
        // The control points sit a quarter of the way in from each end and are shifted by yDrop on
        // y, so a negative yDrop makes the cable sag; start (0,0,0), end (4,0,0) and the default
        // -0.1 give (1,-0.1,0) and (3,-0.1,0).
        var c = startPoint + dist * 0.25f;
        c.y += yDrop;
        node.Position = c;

        node = spline.SplineNodes[2]; // control point 2
        c = endPoint - dist * 0.25f;
        c.y += yDrop;
        node.Position = c;

        node = spline.SplineNodes[3]; // end point
        node.Position = endPoint;
    }

    /// <summary>
    /// Draws a straight cable as a two-node linear spline with one mesh segment, a fixed flattened
    /// cross-section and shadow casting off; as in DrawSpline, this setup happens only on the first
    /// call.
    /// </summary>
    public static void DrawLinearSpline(GameObject go, Vector3 startPoint, Vector3 endPoint) {
        var spline = go.GetComponent<Spline>();
        var splineMesh = go.GetComponent<SplineMesh>();

        if (spline == null) {
            spline = go.AddComponent<Spline>();
            spline.interpolationMode = Spline.InterpolationMode.Linear;
            spline.rotationMode = Spline.RotationMode.Tangent;
            for (int i = 0; i < 2; i++) {
                GameObject s = spline.AddSplineNode();
                s.name = "000" + i;
                s.transform.parent = go.transform;
                s.transform.localPosition = Vector3.zero;
                s.transform.localEulerAngles = Vector3.zero;
                s.transform.localScale = Vector3.one;
            }
            go.AddComponent<MeshRenderer>();

            GOAssembler.Modify(go).SetMaterial(ResourceManager.LoadMaterial("PowerlineWireSpline"), false, ShadowCastingMode.Off);
            splineMesh = go.AddComponent<SplineMesh>();
            splineMesh.spline = spline;
            splineMesh.baseMesh = ResourceManager.LoadMesh("CableWireBox");
            splineMesh.xyScale = new Vector2(0.03f, 0.01f);
            splineMesh.segmentCount = 1;
        }

        // An existing Spline must hold at least two nodes for this indexing.
        var node = spline.SplineNodes[0];
        node.Position = startPoint;    // start point

        node = spline.SplineNodes[1]; // end point
        node.Position = endPoint;
    }
}
