using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The selected vertices, faces or edges of the mesh that a MUtil_MeshMaster edits. The owner's
/// meshEditMode decides which of the three lists is drawn and edited. Edits go straight to the
/// mesh given to the constructor (the shared mesh).
/// </summary>
public class MUtil_Selection {
	private MUtil_MeshMaster master;
	private Mesh mesh;

	private List<int> selectedVerts = new List<int>();
	private List<MUtil_Tri> selectedTris = new List<MUtil_Tri>();
	private List<MUtil_Edge> selectedEdges = new List<MUtil_Edge>();

	public MUtil_Selection(MUtil_MeshMaster owner, Mesh m) {
		master = owner;
		mesh = m;
	}

	public void selectVertex(int v) {
		selectedVerts.Add(v);
	}

	/// <summary>
	/// triIdx counts triangles over the whole mesh, submesh after submesh, as mesh.triangles does.
	/// </summary>
	public void selectFace(int triIdx) {
		selectedTris.Add(getAllTris()[triIdx]);
	}

	/// <summary>
	/// The edge from v1 to v2 of triangle triIdx.
	/// </summary>
	public void selectEdge(int v1, int v2, int triIdx) {
		selectedEdges.Add(new MUtil_Edge(v1, v2, triIdx));
	}

	/// <summary>
	/// Moves the selected vertices (or the corners of the selected faces, or the ends of the
	/// selected edges) by m, which is in the mesh's own space. Their normals and tangents turn with it.
	/// </summary>
	public void applyToSelection(Matrix4x4 m) {
		var verts = mesh.vertices;
		var normals = mesh.normals;
		var tangents = mesh.tangents;
		var normalMatrix = m.inverse.transpose;
		foreach(var v in getSelectedVertices()) {
			verts[v] = m.MultiplyPoint3x4(verts[v]);
			if(v < normals.Length) normals[v] = normalMatrix.MultiplyVector(normals[v]).normalized;
			if(v < tangents.Length) tangents[v] = transformTangent(m, tangents[v], false);
		}
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.tangents = tangents;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Reverses the winding of the selected faces. A vertex used by flipped faces only has its
	/// normal turned around too; one shared with other faces keeps it.
	/// </summary>
	public void flipTriangles() {
		var tris = getTriangleLists();
		var flipped = new HashSet<MUtil_Tri>(selectedTris);
		var flippedVerts = new HashSet<int>();
		foreach(var t in flipped) {
			var ix = tris[t.submesh];
			int i = t.subTriIdx*3;
			int tmp = ix[i+1];
			ix[i+1] = ix[i+2];
			ix[i+2] = tmp;
			flippedVerts.UnionWith(new int[] { ix[i], ix[i+1], ix[i+2] });
		}
		foreach(var t in getAllTris()) {
			if(flipped.Contains(t)) continue;
			for(int k=0; k<3; k++) flippedVerts.Remove(tris[t.submesh][t.subTriIdx*3+k]);
		}
		var normals = mesh.normals;
		foreach(var v in flippedVerts) {
			if(v < normals.Length) normals[v] = -normals[v];
		}
		mesh.normals = normals;
		for(int sm=0; sm<tris.Length; sm++) mesh.SetTriangles(tris[sm], sm);
	}

	/// <summary>
	/// Splits each selected edge (each edge of the selected faces, or each edge with both ends
	/// selected, per mode) at its midpoint: one new vertex per edge, and each triangle with that
	/// edge becomes two, the new one added at the end of its submesh. Triangle numbers change, so
	/// the face and edge selections are cleared.
	/// </summary>
	public void splitEdges() {
		var tris = new List<int>[mesh.subMeshCount];
		for(int sm=0; sm<tris.Length; sm++) tris[sm] = new List<int>(mesh.GetTriangles(sm));
		int nVerts = mesh.vertexCount;
		var ends = new List<int[]>(); // the two ends of each new vertex's edge
		foreach(var e in getSelectedEdges()) {
			int mid = -1;
			foreach(var t in tris) {
				int len = t.Count;
				for(int i=0; i<len; i+=3) {
					for(int k=0; k<3; k++) {
						int a = t[i+k];
						int b = t[i+(k+1)%3];
						int c = t[i+(k+2)%3];
						if(!((a == e.v1 && b == e.v2) || (a == e.v2 && b == e.v1))) continue;
						if(mid < 0) {
							mid = nVerts + ends.Count;
							ends.Add(new int[] { a, b });
						}
						// a,b,c becomes a,mid,c and mid,b,c: both keep the winding of the original
						t[i] = a;
						t[i+1] = mid;
						t[i+2] = c;
						t.AddRange(new int[] { mid, b, c });
						break;
					}
				}
			}
		}
		mesh.vertices = addMidpoints(mesh.vertices, ends, (a, b) => (a + b) * 0.5f);
		mesh.normals = addMidpoints(mesh.normals, ends, (a, b) => (a + b).normalized);
		mesh.tangents = addMidpoints(mesh.tangents, ends, (a, b) => {
			var v = ((Vector3)a + (Vector3)b).normalized;
			return new Vector4(v.x, v.y, v.z, a.w);
		});
		mesh.uv = addMidpoints(mesh.uv, ends, (a, b) => (a + b) * 0.5f);
		mesh.uv2 = addMidpoints(mesh.uv2, ends, (a, b) => (a + b) * 0.5f);
		mesh.colors = addMidpoints(mesh.colors, ends, (a, b) => Color.Lerp(a, b, 0.5f));
		// the new vertex follows the bones of its edge's first end
		mesh.boneWeights = addMidpoints(mesh.boneWeights, ends, (a, b) => a);
		for(int sm=0; sm<tris.Length; sm++) mesh.SetTriangles(tris[sm].ToArray(), sm);
		mesh.RecalculateBounds();
		selectedTris.Clear();
		selectedEdges.Clear();
	}

	/// <summary>
	/// Bakes the object's local position, rotation and scale into the whole mesh and resets the
	/// transform, so the object looks the same. A mirroring scale reverses every triangle's
	/// winding so the faces keep facing out.
	/// </summary>
	public void bakeTransform() {
		var tr = master.transform;
		var m = Matrix4x4.TRS(tr.localPosition, tr.localRotation, tr.localScale);
		bool mirrored = m.determinant < 0f;
		var normalMatrix = m.inverse.transpose;
		var verts = mesh.vertices;
		var normals = mesh.normals;
		var tangents = mesh.tangents;
		for(int i=0; i<verts.Length; i++) verts[i] = m.MultiplyPoint3x4(verts[i]);
		for(int i=0; i<normals.Length; i++) normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized;
		for(int i=0; i<tangents.Length; i++) tangents[i] = transformTangent(m, tangents[i], mirrored);
		mesh.vertices = verts;
		mesh.normals = normals;
		mesh.tangents = tangents;
		if(mirrored) {
			for(int sm=0; sm<mesh.subMeshCount; sm++) {
				var t = mesh.GetTriangles(sm);
				for(int i=0; i<t.Length; i+=3) {
					int tmp = t[i+1];
					t[i+1] = t[i+2];
					t[i+2] = tmp;
				}
				mesh.SetTriangles(t, sm);
			}
		}
		mesh.RecalculateBounds();
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;
	}

	/// <summary>
	/// Gizmos for the current mode: a small wire cube on each selected vertex, the outline of each
	/// selected face, each selected edge.
	/// </summary>
	public void drawSelection() {
		var tr = master.transform;
		var verts = mesh.vertices;
		var tris = getTriangleLists();
		Gizmos.color = Color.yellow;
		switch(master.meshEditMode) {
			case MUtil_MeshEditMode.faces:
				foreach(var t in selectedTris) {
					var ix = tris[t.submesh];
					for(int k=0; k<3; k++) {
						Gizmos.DrawLine(tr.TransformPoint(verts[ix[t.subTriIdx*3+k]]), tr.TransformPoint(verts[ix[t.subTriIdx*3+(k+1)%3]]));
					}
				}
				break;
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) Gizmos.DrawLine(tr.TransformPoint(verts[e.v1]), tr.TransformPoint(verts[e.v2]));
				break;
			default:
				foreach(var v in selectedVerts) Gizmos.DrawWireCube(tr.TransformPoint(verts[v]), Vector3.one * master.normalSize * 0.1f);
				break;
		}
	}

	/// <summary>
	/// The vertices the selection moves, each once: the selected vertices, the corners of the
	/// selected faces, or the ends of the selected edges.
	/// </summary>
	private HashSet<int> getSelectedVertices() {
		var set = new HashSet<int>();
		switch(master.meshEditMode) {
			case MUtil_MeshEditMode.faces:
				var tris = getTriangleLists();
				foreach(var t in selectedTris) {
					for(int k=0; k<3; k++) set.Add(tris[t.submesh][t.subTriIdx*3+k]);
				}
				break;
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) set.UnionWith(new int[] { e.v1, e.v2 });
				break;
			default:
				set.UnionWith(selectedVerts);
				break;
		}
		return set;
	}

	/// <summary>
	/// The vertex pairs that splitEdges splits, each once (triangleIdx -1).
	/// </summary>
	private HashSet<MUtil_Edge> getSelectedEdges() {
		var set = new HashSet<MUtil_Edge>();
		var tris = getTriangleLists();
		switch(master.meshEditMode) {
			case MUtil_MeshEditMode.faces:
				foreach(var t in selectedTris) {
					var ix = tris[t.submesh];
					for(int k=0; k<3; k++) addEdge(set, ix[t.subTriIdx*3+k], ix[t.subTriIdx*3+(k+1)%3]);
				}
				break;
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) addEdge(set, e.v1, e.v2);
				break;
			default:
				foreach(var ix in tris) {
					for(int i=0; i<ix.Length; i++) {
						int a = ix[i];
						int b = ix[i%3 == 2 ? i-2 : i+1];
						if(selectedVerts.Contains(a) && selectedVerts.Contains(b)) addEdge(set, a, b);
					}
				}
				break;
		}
		return set;
	}

	private static void addEdge(HashSet<MUtil_Edge> set, int a, int b) {
		// a triangle that repeats a vertex has no edge there
		if(a != b) set.Add(new MUtil_Edge(a, b, -1));
	}

	/// <summary>
	/// The index list of each submesh.
	/// </summary>
	private int[][] getTriangleLists() {
		var tris = new int[mesh.subMeshCount][];
		for(int sm=0; sm<tris.Length; sm++) tris[sm] = mesh.GetTriangles(sm);
		return tris;
	}

	/// <summary>
	/// Every triangle of the mesh, numbered over all submeshes in order.
	/// </summary>
	private List<MUtil_Tri> getAllTris() {
		var result = new List<MUtil_Tri>();
		for(int sm=0; sm<mesh.subMeshCount; sm++) {
			int nTris = mesh.GetTriangles(sm).Length / 3;
			for(int i=0; i<nTris; i++) {
				var t = new MUtil_Tri();
				t.submesh = sm;
				t.subTriIdx = i;
				t.idx = result.Count;
				result.Add(t);
			}
		}
		return result;
	}

	/// <summary>
	/// A channel with one value added per new vertex, made from the values at its edge's ends;
	/// a channel the mesh lacks stays empty.
	/// </summary>
	private static T[] addMidpoints<T>(T[] values, List<int[]> ends, System.Func<T, T, T> mid) {
		if(values.Length == 0) return values;
		var added = new List<T>();
		foreach(var e in ends) added.Add(mid(values[e[0]], values[e[1]]));
		return MUtil_ArrayUtils<T>.combineArrays(values, added);
	}

	private static Vector4 transformTangent(Matrix4x4 m, Vector4 t, bool mirrored) {
		var v = m.MultiplyVector(t).normalized;
		return new Vector4(v.x, v.y, v.z, mirrored ? -t.w : t.w);
	}
}
