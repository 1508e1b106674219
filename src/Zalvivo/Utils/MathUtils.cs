/*
 * Holds a float parity check and mesh helpers. CreatePlane builds a flat subdivided grid mesh in
 * the horizontal or vertical plane, positioned by an anchor, with UVs spanning 0 to 1 over the
 * whole grid. DuplicateMesh makes a new Mesh from another mesh's vertex, triangle, uv, normal,
 * color and tangent arrays.
 */
using Zalvivo.Data;
using UnityEngine;

namespace Zalvivo.Utils {
    public class MathUtils {
        public MathUtils() {
        }

        public static bool IsEven(float num) {
            // Returns true only when the float remainder is exactly zero, so 4 and -4 are even.
            return  num % 2 == 0;
        }

        public static bool IsOdd(float num) {
            return !IsEven(num);
        }
    }

    public static class MeshUtils {
        public static Mesh CreatePlane(float width, float length, int widthSegments, int lengthSegments, Orientation orientation = Orientation.Horizontal, Vector3 anchor = new Vector3()) {
            // With 254 segments per side the grid has 255 × 255 = 65025 vertices, which stays
            // under the 65536 that a 16-bit index buffer can address.
            widthSegments = Mathf.Clamp(widthSegments, 1, 254);
            lengthSegments = Mathf.Clamp(lengthSegments, 1, 254);
            // Each anchor component is a 0–1 fraction marking which point of the plane sits at the
            // local origin: for width 4, anchor.x 0 gives relativeCenter.x -2 and vertices from 0
            // to 4, 0.5 centres the plane, and 1 gives -4 to 0.
            anchor.x = Mathf.Clamp01(anchor.x);
            anchor.y = Mathf.Clamp01(anchor.y);
            anchor.z = Mathf.Clamp01(anchor.z);
            Vector3 relativeCenter = anchor;
            if (orientation == Orientation.Horizontal) {
                // The axis normal to the plane is not scaled: anchor.y is used directly as the
                // height of a horizontal plane, and anchor.z as the depth of a vertical one.
                relativeCenter = new Vector3(width * anchor.x - width * 0.5f, anchor.y, length * anchor.z - length * 0.5f);
            } else {
                relativeCenter = new Vector3(width * anchor.x - width * 0.5f, length * anchor.y - length * 0.5f, anchor.z);
            }

            Mesh m = new Mesh();
            int h = widthSegments + 1;
            int v = lengthSegments + 1;
            // Each cell becomes two triangles of three indices each.
            int numTris = widthSegments * lengthSegments * 6;
            int numVerts = h * v;

            Vector3[] verts = new Vector3[numVerts];
            Vector2[] uvs = new Vector2[numVerts];
            int[] tris = new int[numTris];
            Vector4[] tangents = new Vector4[numVerts];
            Vector4 tangent = new Vector4(1f, 0f, 0f, -1f);
            int index = 0;

            // Calculate width/length segment sizes
            float segmentWidth = width / widthSegments;
            float segmentLength = length / lengthSegments;

            // Rows advance along length and columns along width, so vertex (x, z) lands at index z
            // * h + x, the layout the triangle loop relies on.
            for (float z = 0.0f; z < v; z++) {
                for (float x = 0.0f; x < h; x++) {
                    if (orientation == Orientation.Horizontal) {
                        verts[index] = new Vector3(x * segmentWidth - width / 2.0f - relativeCenter.x, relativeCenter.y, z * segmentLength - length / 2.0f - relativeCenter.z);
                    } else {
                        verts[index] = new Vector3(x * segmentWidth - width / 2.0f - relativeCenter.x, z * segmentLength - length / 2.0f - relativeCenter.y, relativeCenter.z);
                    }
                    tangents[index] = tangent;
                    // Float loop counters keep these divisions fractional, so UVs run from 0 to 1
                    // inclusive.
                    uvs[index++] = new Vector2(x / widthSegments, z / lengthSegments);
                }
            }

            index = 0;
            for (int z = 0; z < lengthSegments; z++) {
                for (int x = 0; x < widthSegments; x++) {
                    // Both triangles of a cell share its diagonal from row z+1, column x to row z,
                    // column x+1.
                    tris[index + 0] = (z * h) + x;
                    tris[index + 1] = ((z + 1) * h) + x;
                    tris[index + 2] = (z * h) + x + 1;

                    tris[index + 3] = ((z + 1) * h) + x;
                    tris[index + 4] = ((z + 1) * h) + x + 1;
                    tris[index + 5] = (z * h) + x + 1;
                    index += 6;
                }
            }

            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the current vertex array, and normals and bounds are recalculated only after both
            // are set.
            m.vertices = verts;
            m.uv = uvs;
            m.triangles = tris;
            m.tangents = tangents;
            m.RecalculateNormals();
            m.RecalculateBounds();

            return m;
        }


        /// <summary>
        /// Unity's Mesh array properties return copies, so the new mesh shares no arrays with
        /// original; only these six arrays are carried over, and vertices again go in before
        /// triangles.
        /// </summary>
        public static Mesh DuplicateMesh(Mesh original) {
            Mesh m = new Mesh();
            m.vertices = original.vertices;
            m.triangles = original.triangles;
            m.uv = original.uv;
            m.normals = original.normals;
            Color[] colors = new Color[original.colors.Length];
            for (int i = 0; i < original.colors.Length; i++) {
                colors[i] = original.colors[i];
            }
            m.colors = colors;
            m.tangents = original.tangents;
            return m;
        }
    }
}
