/*
 * Wraps one GameObject in a fluent builder: a factory makes a new empty object, wraps an existing
 * one or clones a prefab, and each setter changes that object and returns the same assembler so
 * calls chain. The mesh, material and box-collider setters go through GetAddComponent, which
 * reuses a component already present, so repeated calls update it rather than stacking copies.
 * Dispose destroys the object and nulls the field that every member reads, so the assembler is not
 * usable afterwards.
 */
using UnityEngine;
using System;

namespace SollaVik {
	public class GOAssembler {
		private GameObject current;

		public GameObject gameObject {
			get { return current; }
		}

		public Transform transform {
			get {return current.transform; }	
		}

		public GOAssembler() {
			current = new GameObject ();
		}

		public GOAssembler(GameObject go) {
			current = go;
		}

		public static GOAssembler Create() {
			return new GOAssembler ();
		}

		public static GOAssembler Modify(GameObject go) {
			return new GOAssembler (go);
		}

		public static GOAssembler Instantiate(GameObject prefab) {
			return new GOAssembler (MonoBehaviour.Instantiate<GameObject>(prefab));
		}

		public GOAssembler SetName(string name) {
			current.name = name;
			return this;
		}

		public GOAssembler SetLayer(string name) {
			current.layer = LayerMask.NameToLayer (name);
			return this;
		}

		/// <summary>
		/// With worldPositionStays true, the object keeps its world pose and its local values are
		/// recomputed against the new parent; false keeps the local values instead.
		/// </summary>
		public GOAssembler SetParent(Transform parent, bool worldPositionStays = true) {
			current.transform.SetParent (parent, worldPositionStays);
			return this;
		}

		public GOAssembler SetActive(bool active) {
			current.SetActive (active);
			return this;
		}

		public GOAssembler SetMesh(Mesh mesh) {
			GetAddComponent<MeshFilter>().sharedMesh = mesh;

			return this;
		}

		public GOAssembler SetMaterial(Material mat, bool receiveShadows = true, UnityEngine.Rendering.ShadowCastingMode castShadow = UnityEngine.Rendering.ShadowCastingMode.On) {
			var comp = GetAddComponent<MeshRenderer>();
			comp.sharedMaterial = mat;
			comp.receiveShadows = receiveShadows;
			comp.shadowCastingMode = castShadow;

			return this;
		}

		public GOAssembler SetScale(Vector3 scale) {
			current.transform.localScale = scale;
			return this;
		}

		/// <summary>
		/// When local is true, the position is relative to the parent; otherwise it is in world
		/// space.
		/// </summary>
		public GOAssembler SetPosition(Vector3 position, bool local=false) {
			if (local) {
				current.transform.localPosition = position;
			} else {
				current.transform.position = position;
			}

			return this;
		}

		public GOAssembler SetRotation(Quaternion rot, bool local=false) {
			if (local) {
				current.transform.localRotation = rot;
			} else {
				current.transform.rotation = rot;
			}

			return this;
		}

		/// <summary>
		/// Angles are in degrees and go through Quaternion.Euler before the same local-or-world
		/// choice.
		/// </summary>
		public GOAssembler SetRotation(float x, float y, float z, bool local=false) {
			return SetRotation( Quaternion.Euler (x, y, z), local);
		}

		/// <summary>
		/// The callback receives the newly added component, for setup inside the chain.
		/// </summary>
		public GOAssembler AddComponent<T>(Action<T> callback = null) where T:Component {
			var comp = current.AddComponent<T>();

			if (callback != null) {
				callback (comp);
			}

			return this;
		}

		/// <summary>
		/// The callback is required here and receives null when the object has no such component.
		/// </summary>
		public GOAssembler GetComponent<T>(Action<T> callback) where T:Component {
			var comp = current.GetComponent<T>();
			callback (comp);
			return this;
		}

		public T GetComponent<T>() where T:Component {
			return current.GetComponent<T> ();
		}

		/// <summary>
		/// The callback sees the component before the destroy is requested; Unity carries out
		/// Destroy at the end of the frame.
		/// </summary>
		public GOAssembler RemoveComponent<T>(Action<T> callback = null) where T:Component {
			var comp = current.GetComponent<T> ();
			if (callback != null) {
				callback (comp);
			}
			MonoBehaviour.Destroy (comp);
			return this;
		}

		/// <summary>
		/// Returns the bare clone, not wrapped, and this assembler keeps pointing at the original.
		/// </summary>
		public GameObject Duplicate() {
			return MonoBehaviour.Instantiate<GameObject> (current);
		}

		public GOAssembler SetBoxCollider(Vector3 size, Vector3 center = default(Vector3)) {
			var bc = GetAddComponent<BoxCollider> ();
			bc.size = size;
			bc.center = center;

			return this;
		}
		public GOAssembler HideInHierarchy(bool hide = true) {
			// Passing false sets None, which also clears any other hide flags the object had.
			current.hideFlags = hide ? HideFlags.HideInHierarchy : HideFlags.None;
			return this;
		}
		public void Dispose() {
			UnityEngine.Object.Destroy (current);
			current = null;
		}

		/// <summary>
		/// Get-or-add: an existing component of type T is returned as is, keeping its current
		/// settings.
		/// </summary>
		private T GetAddComponent<T>() where T : Component {
			var comp = current.GetComponent<T> ();

			if (comp == null) {
				comp = current.AddComponent<T> ();
			}

			return comp;
		}
	}
}
