// Stand-in for the engine's meshes and renderers (UnityEngine: Mesh, BoneWeight, MeshFilter, Renderer, MeshRenderer,
// SkinnedMeshRenderer). A Mesh keeps its arrays for real (getters hand out copies, as the engine does), with
// submeshes, bounds and normals computed from the vertices. Renderers hold their materials; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine {
	[Serializable]
	public struct BoneWeight {
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public class Mesh : Object {
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Vector2[] uv0 = new Vector2[0], uvSecond = new Vector2[0];
		Color[] cols = new Color[0];
		BoneWeight[] weights = new BoneWeight[0];
		Matrix4x4[] poses = new Matrix4x4[0];
		int[][] submeshes = { new int[0] };
		Bounds boundsValue;

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
		public int vertexCount { get { return verts.Length; } }
		public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
		public Vector4[] tangents { get { return Copy(tans); } set { tans = Copy(value); } }
		public Vector2[] uv { get { return Copy(uv0); } set { uv0 = Copy(value); } }
		/// <summary>The second texture coordinate set; uv1 is the engine's older name for it.</summary>
		public Vector2[] uv2 { get { return Copy(uvSecond); } set { uvSecond = Copy(value); } }
		public Vector2[] uv1 { get { return uv2; } }
		public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
		public BoneWeight[] boneWeights { get { return Copy(weights); } set { weights = Copy(value); } }
		public Matrix4x4[] bindposes { get { return Copy(poses); } }

		/// <summary>All submeshes' triangles joined; setting it makes the mesh one submesh.</summary>
		public int[] triangles {
			get { return submeshes.SelectMany(t => t).ToArray(); }
			set { submeshes = new[] { Copy(value) }; }
		}
		public int subMeshCount {
			get { return submeshes.Length; }
			set {
				int[][] s = new int[Math.Max(0, value)][];
				for (int i = 0; i < s.Length; i++) s[i] = i < submeshes.Length ? submeshes[i] : new int[0];
				submeshes = s;
			}
		}
		public int[] GetTriangles(int submesh) {
			if (submesh < 0 || submesh >= submeshes.Length) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return Copy(submeshes[submesh]);
		}
		public void SetTriangles(int[] triangles, int submesh) {
			if (submesh < 0 || submesh >= submeshes.Length) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			int[][] s = (int[][])submeshes.Clone();
			s[submesh] = Copy(triangles);
			submeshes = s;
		}

		public Bounds bounds { get { return boundsValue; } }
		public void RecalculateBounds() {
			if (verts.Length == 0) { boundsValue = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) {
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			boundsValue = new Bounds((min + max) * 0.5f, max - min);
		}
		/// <summary>Each vertex's normal is the normalized sum of the (area-weighted) normals of the triangles using it.</summary>
		public void RecalculateNormals() {
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] tris in submeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3) {
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
					n[a] += face; n[b] += face; n[c] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
		public void MarkDynamic() { }

		internal Mesh Duplicate() {
			Mesh m = (Mesh)MemberwiseClone(); // arrays are never changed in place, so sharing them is safe
			m.name = name + " Instance";
			return m;
		}
	}

	public class MeshFilter : Component {
		Mesh meshValue;
		bool ownMesh;
		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; ownMesh = false; } }
		/// <summary>This filter's own mesh: on first use a copy of the shared mesh (or a new one), as the engine does.</summary>
		public Mesh mesh {
			get {
				if (!ownMesh || meshValue == null) { meshValue = meshValue != null ? meshValue.Duplicate() : new Mesh(); ownMesh = true; }
				return meshValue;
			}
		}
	}

	public class Renderer : Behaviour {
		Material[] mats = new Material[0];
		bool ownMaterials;
		public int lightmapIndex = -1;

		/// <summary>The materials as set; a renderer that has none gets one blank material, as art stays blank here.</summary>
		public Material[] sharedMaterials {
			get { if (mats.Length == 0) mats = new[] { new Material() }; return (Material[])mats.Clone(); }
		}
		public Material sharedMaterial {
			get { return sharedMaterials[0]; }
		}
		/// <summary>This renderer's own copies of its materials (made on first use, as the engine does).</summary>
		public Material[] materials {
			get {
				Material[] m = sharedMaterials;
				if (!ownMaterials) { mats = m.Select(x => x == null ? null : new Material(x)).ToArray(); ownMaterials = true; }
				return (Material[])mats.Clone();
			}
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); ownMaterials = true; }
		}
		public Material material {
			get { return materials[0]; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
	}
}
