using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The selected vertices, faces or edges of the mesh that a MUtil_MeshMaster edits. The owner's
/// meshEditMode decides which of the three lists is picked, drawn and edited; each list is kept
/// when the mode changes. Edits go straight to the mesh given to the constructor (the shared mesh).
/// Faces are MUtil_Tri (submesh, index in that submesh, index in the whole triangle list); edges
/// are MUtil_Edge, each one belonging to one triangle.
/// </summary>
public class MUtil_Selection {
	private MUtil_MeshMaster master;
	private Mesh mesh;

	public List<int> selectedVerts = new List<int>();
	public List<MUtil_Tri> selectedTris = new List<MUtil_Tri>();
	public List<MUtil_Edge> selectedEdges = new List<MUtil_Edge>();

	public MUtil_Selection(MUtil_MeshMaster owner, Mesh m) {
		master = owner;
		mesh = m;
	}

	public MUtil_MeshEditMode mode {
		get { return master.meshEditMode; }
	}

	/// <summary>
	/// Number of selected elements of the current mode.
	/// </summary>
	public int count {
		get {
			switch(mode) {
				case MUtil_MeshEditMode.faces: return selectedTris.Count;
				case MUtil_MeshEditMode.edges: return selectedEdges.Count;
				default: return selectedVerts.Count;
			}
		}
	}

	public void clear() {
		selectedVerts.Clear();
		selectedTris.Clear();
		selectedEdges.Clear();
	}

	public bool selectVertex(int v) {
		if(v < 0 || v >= mesh.vertexCount) return false;
		if(!selectedVerts.Contains(v)) selectedVerts.Add(v);
		return true;
	}

	/// <summary>
	/// triIdx counts triangles over the whole mesh, submesh after submesh, as mesh.triangles does.
	/// </summary>
	public bool selectFace(int triIdx) {
		var all = getAllTris();
		if(triIdx < 0 || triIdx >= all.Count) return false;
		if(!selectedTris.Contains(all[triIdx])) selectedTris.Add(all[triIdx]);
		return true;
	}

	/// <summary>
	/// The edge is taken from the first triangle that has both vertices as neighbours.
	/// </summary>
	public bool selectEdge(int v1, int v2) {
		if(v1 == v2) return false;
		foreach(var e in getAllEdges()) {
			if((e.v1 == v1 && e.v2 == v2) || (e.v1 == v2 && e.v2 == v1)) {
				if(!selectedEdges.Contains(e)) selectedEdges.Add(e);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Picks what a click at worldPoint picks: the nearest vertex, the face with the nearest
	/// centre or the edge with the nearest midpoint, per mode. False when the mesh has none.
	/// </summary>
	public bool selectNearest(Vector3 worldPoint) {
		var tr = master.transform;
		var verts = mesh.vertices;
		float best = float.MaxValue;
		switch(mode) {
			case MUtil_MeshEditMode.faces: {
				MUtil_Tri found = null;
				var tris = getTriangleLists();
				foreach(var t in getAllTris()) {
					var ix = tris[t.submesh];
					var c = (verts[ix[t.subTriIdx*3]] + verts[ix[t.subTriIdx*3+1]] + verts[ix[t.subTriIdx*3+2]]) / 3f;
					var d = (tr.TransformPoint(c) - worldPoint).sqrMagnitude;
					if(d < best) { best = d; found = t; }
				}
				if(found == null) return false;
				if(!selectedTris.Contains(found)) selectedTris.Add(found);
				return true;
			}
			case MUtil_MeshEditMode.edges: {
				MUtil_Edge found = null;
				foreach(var e in getAllEdges()) {
					var d = (e.centerInWorld - worldPoint).sqrMagnitude;
					if(d < best) { best = d; found = e; }
				}
				if(found == null) return false;
				if(!selectedEdges.Contains(found)) selectedEdges.Add(found);
				return true;
			}
			default: {
				int found = -1;
				for(int i=0; i<verts.Length; i++) {
					var d = (tr.TransformPoint(verts[i]) - worldPoint).sqrMagnitude;
					if(d < best) { best = d; found = i; }
				}
				if(found < 0) return false;
				return selectVertex(found);
			}
		}
	}

	/// <summary>
	/// Selects every element of the current mode.
	/// </summary>
	public void selectAll() {
		switch(mode) {
			case MUtil_MeshEditMode.faces:
				selectedTris = getAllTris();
				break;
			case MUtil_MeshEditMode.edges:
				selectedEdges = getAllEdges();
				break;
			default:
				selectedVerts.Clear();
				for(int i=0; i<mesh.vertexCount; i++) selectedVerts.Add(i);
				break;
		}
	}

	/// <summary>
	/// The vertices the selection moves, each once, in ascending order: the selected vertices,
	/// the corners of the selected faces, or the ends of the selected edges.
	/// </summary>
	public List<int> getSelectedVertices() {
		var set = new HashSet<int>();
		switch(mode) {
			case MUtil_MeshEditMode.faces: {
				var tris = getTriangleLists();
				foreach(var t in selectedTris) {
					for(int k=0; k<3; k++) set.Add(tris[t.submesh][t.subTriIdx*3+k]);
				}
				break;
			}
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) {
					set.Add(e.v1);
					set.Add(e.v2);
				}
				break;
			default:
				foreach(var v in selectedVerts) set.Add(v);
				break;
		}
		var result = new List<int>(set);
		result.Sort();
		return result;
	}

	/// <summary>
	/// Moves the selected vertices by m, which is in the mesh's own (local) space. Their normals
	/// and tangents turn with it.
	/// </summary>
	public void applyToSelection(Matrix4x4 m) {
		var sel = getSelectedVertices();
		if(sel.Count == 0) {
			Debug.Log("Nothing selected");
			return;
		}
		var verts = mesh.vertices;
		var normals = mesh.normals;
		var tangents = mesh.tangents;
		bool hasNormals = normals.Length == verts.Length;
		bool hasTangents = tangents.Length == verts.Length;
		var normalMatrix = m.inverse.transpose;
		foreach(var v in sel) {
			verts[v] = m.MultiplyPoint3x4(verts[v]);
			if(hasNormals) normals[v] = normalMatrix.MultiplyVector(normals[v]).normalized;
			if(hasTangents) tangents[v] = transformTangent(m, tangents[v], false);
		}
		mesh.vertices = verts;
		if(hasNormals) mesh.normals = normals;
		if(hasTangents) mesh.tangents = tangents;
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Reverses the winding of the selected faces. A vertex used by flipped faces only has its
	/// normal turned around too; one shared with other faces keeps it.
	/// </summary>
	public void flipTriangles() {
		if(mode != MUtil_MeshEditMode.faces) {
			Debug.LogError("Must be in faces mode to flip face normals");
			return;
		}
		if(selectedTris.Count == 0) {
			Debug.Log("No faces selected");
			return;
		}
		var tris = getTriangleLists();
		var flipped = new HashSet<MUtil_Tri>(selectedTris);
		var flippedVerts = new HashSet<int>();
		foreach(var t in flipped) {
			var ix = tris[t.submesh];
			int i = t.subTriIdx*3;
			int tmp = ix[i+1];
			ix[i+1] = ix[i+2];
			ix[i+2] = tmp;
			for(int k=0; k<3; k++) flippedVerts.Add(ix[i+k]);
		}
		// a vertex also used by a face that was not flipped keeps its normal
		foreach(var t in getAllTris()) {
			if(flipped.Contains(t)) continue;
			for(int k=0; k<3; k++) flippedVerts.Remove(tris[t.submesh][t.subTriIdx*3+k]);
		}
		var normals = mesh.normals;
		if(normals.Length == mesh.vertexCount && flippedVerts.Count > 0) {
			foreach(var v in flippedVerts) normals[v] = -normals[v];
			mesh.normals = normals;
		}
		for(int sm=0; sm<tris.Length; sm++) mesh.SetTriangles(tris[sm], sm);
	}

	/// <summary>
	/// Splits each selected edge at its midpoint: one new vertex per edge (every channel
	/// interpolated), and each triangle that has those two vertices becomes two, the new one added
	/// at the end of its submesh. The edges are those selected, those of the selected faces, or
	/// those with both ends selected, per mode. Triangle numbers change, so the face and edge
	/// selections are cleared and the new vertices are added to the vertex selection.
	/// </summary>
	public void splitEdges() {
		var pairs = getSelectedEdgePairs();
		if(pairs.Count == 0) {
			Debug.Log("No edges selected to split");
			return;
		}
		int n = mesh.vertexCount;
		var verts = new List<Vector3>(mesh.vertices);
		var normals = channel(mesh.normals, n);
		var tangents = channel(mesh.tangents, n);
		var uv = channel(mesh.uv, n);
		var uv1 = channel(mesh.uv1, n);
		var uv2 = channel(mesh.uv2, n);
		var colors = channel(mesh.colors, n);
		var boneWeights = channel(mesh.boneWeights, n);

		var tris = new List<int>[mesh.subMeshCount];
		for(int sm=0; sm<tris.Length; sm++) tris[sm] = new List<int>(mesh.GetTriangles(sm));

		var added = new List<int>();
		foreach(var e in pairs) {
			int mid = -1;
			for(int sm=0; sm<tris.Length; sm++) {
				var t = tris[sm];
				int len = t.Count;
				for(int i=0; i<len; i+=3) {
					for(int k=0; k<3; k++) {
						int a = t[i+k];
						int b = t[i+(k+1)%3];
						int c = t[i+(k+2)%3];
						if(!((a == e.v1 && b == e.v2) || (a == e.v2 && b == e.v1))) continue;
						if(mid < 0) {
							mid = verts.Count;
							added.Add(mid);
							verts.Add((verts[a] + verts[b]) * 0.5f);
							if(normals != null) {
								var nm = normals[a] + normals[b];
								normals.Add(nm.sqrMagnitude > 0f ? nm.normalized : normals[a]);
							}
							if(tangents != null) {
								var ta = tangents[a];
								var tb = tangents[b];
								var tv = new Vector3(ta.x + tb.x, ta.y + tb.y, ta.z + tb.z);
								tv = tv.sqrMagnitude > 0f ? tv.normalized : new Vector3(ta.x, ta.y, ta.z);
								tangents.Add(new Vector4(tv.x, tv.y, tv.z, ta.w));
							}
							if(uv != null) uv.Add((uv[a] + uv[b]) * 0.5f);
							if(uv1 != null) uv1.Add((uv1[a] + uv1[b]) * 0.5f);
							if(uv2 != null) uv2.Add((uv2[a] + uv2[b]) * 0.5f);
							if(colors != null) colors.Add(Color.Lerp(colors[a], colors[b], 0.5f));
							if(boneWeights != null) boneWeights.Add(mixBoneWeights(boneWeights[a], boneWeights[b]));
						}
						// a,b,c becomes a,mid,c and mid,b,c: both keep the winding of the original
						t[i] = a;
						t[i+1] = mid;
						t[i+2] = c;
						t.Add(mid);
						t.Add(b);
						t.Add(c);
						break;
					}
				}
			}
		}

		mesh.vertices = verts.ToArray();
		if(normals != null) mesh.normals = normals.ToArray();
		if(tangents != null) mesh.tangents = tangents.ToArray();
		if(uv != null) mesh.uv = uv.ToArray();
		if(uv1 != null) mesh.uv1 = uv1.ToArray();
		if(uv2 != null) mesh.uv2 = uv2.ToArray();
		if(colors != null) mesh.colors = colors.ToArray();
		if(boneWeights != null) mesh.boneWeights = boneWeights.ToArray();
		for(int sm=0; sm<tris.Length; sm++) mesh.SetTriangles(tris[sm].ToArray(), sm);
		mesh.RecalculateBounds();

		selectedTris.Clear();
		selectedEdges.Clear();
		foreach(var v in added) selectedVerts.Add(v);
		Debug.Log("Split " + pairs.Count + " edges, added " + added.Count + " vertices");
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
		if(normals.Length > 0) mesh.normals = normals;
		if(tangents.Length > 0) mesh.tangents = tangents;
		if(mirrored) {
			for(int sm=0; sm<mesh.subMeshCount; sm++) {
				var t = mesh.GetTriangles(sm);
				for(int i=0; i+2<t.Length; i+=3) {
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
	/// selected face, each selected edge with a dot on its midpoint.
	/// </summary>
	public void drawSelection() {
		var tr = master.transform;
		var verts = mesh.vertices;
		float size = master.normalSize * 0.1f;
		var oldColor = Gizmos.color;
		Gizmos.color = Color.yellow;
		switch(mode) {
			case MUtil_MeshEditMode.faces: {
				var tris = getTriangleLists();
				foreach(var t in selectedTris) {
					var ix = tris[t.submesh];
					var p0 = tr.TransformPoint(verts[ix[t.subTriIdx*3]]);
					var p1 = tr.TransformPoint(verts[ix[t.subTriIdx*3+1]]);
					var p2 = tr.TransformPoint(verts[ix[t.subTriIdx*3+2]]);
					Gizmos.DrawLine(p0, p1);
					Gizmos.DrawLine(p1, p2);
					Gizmos.DrawLine(p2, p0);
				}
				break;
			}
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) {
					var p0 = tr.TransformPoint(verts[e.v1]);
					var p1 = tr.TransformPoint(verts[e.v2]);
					e.centerInWorld = (p0 + p1) * 0.5f;
					Gizmos.DrawLine(p0, p1);
					Gizmos.DrawSphere(e.centerInWorld, size * 0.5f);
				}
				break;
			default:
				foreach(var v in selectedVerts) {
					Gizmos.DrawWireCube(tr.TransformPoint(verts[v]), Vector3.one * size);
				}
				break;
		}
		Gizmos.color = oldColor;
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
		int idx = 0;
		for(int sm=0; sm<mesh.subMeshCount; sm++) {
			int nTris = mesh.GetTriangles(sm).Length / 3;
			for(int i=0; i<nTris; i++) {
				var t = new MUtil_Tri();
				t.submesh = sm;
				t.subTriIdx = i;
				t.idx = idx++;
				result.Add(t);
			}
		}
		return result;
	}

	/// <summary>
	/// The three edges of every triangle, in triangle order, with their midpoints in world space.
	/// Corners that repeat a vertex give no edge.
	/// </summary>
	private List<MUtil_Edge> getAllEdges() {
		var tr = master.transform;
		var verts = mesh.vertices;
		var tris = getTriangleLists();
		var result = new List<MUtil_Edge>();
		int idx = 0;
		for(int sm=0; sm<tris.Length; sm++) {
			var ix = tris[sm];
			for(int i=0; i+2<ix.Length; i+=3, idx++) {
				for(int k=0; k<3; k++) {
					int a = ix[i+k];
					int b = ix[i+(k+1)%3];
					if(a == b) continue;
					var e = new MUtil_Edge(a, b, idx);
					e.centerInWorld = tr.TransformPoint((verts[a] + verts[b]) * 0.5f);
					result.Add(e);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The vertex pairs that splitEdges splits, each once (triangleIdx -1), in selection order.
	/// </summary>
	private List<MUtil_Edge> getSelectedEdgePairs() {
		var result = new List<MUtil_Edge>();
		var seen = new HashSet<MUtil_Edge>();
		switch(mode) {
			case MUtil_MeshEditMode.faces: {
				var tris = getTriangleLists();
				foreach(var t in selectedTris) {
					var ix = tris[t.submesh];
					for(int k=0; k<3; k++) {
						addPair(ix[t.subTriIdx*3+k], ix[t.subTriIdx*3+(k+1)%3], result, seen);
					}
				}
				break;
			}
			case MUtil_MeshEditMode.edges:
				foreach(var e in selectedEdges) addPair(e.v1, e.v2, result, seen);
				break;
			default: {
				var sel = new HashSet<int>(selectedVerts);
				foreach(var e in getAllEdges()) {
					if(sel.Contains(e.v1) && sel.Contains(e.v2)) addPair(e.v1, e.v2, result, seen);
				}
				break;
			}
		}
		return result;
	}

	private void addPair(int a, int b, List<MUtil_Edge> result, HashSet<MUtil_Edge> seen) {
		if(a == b) return;
		var e = new MUtil_Edge(a, b, -1);
		if(seen.Add(e)) result.Add(e);
	}

	/// <summary>
	/// A channel as a list when it has one value per vertex, otherwise null (the mesh lacks it).
	/// </summary>
	private static List<T> channel<T>(T[] values, int nVerts) {
		if(values == null || values.Length != nVerts || nVerts == 0) return null;
		return new List<T>(values);
	}

	private static Vector4 transformTangent(Matrix4x4 m, Vector4 t, bool mirrored) {
		var v = m.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
		return new Vector4(v.x, v.y, v.z, mirrored ? -t.w : t.w);
	}

	/// <summary>
	/// Half of each vertex's weights, merged per bone; the four heaviest bones are kept and
	/// their weights scaled to add up to one.
	/// </summary>
	private static BoneWeight mixBoneWeights(BoneWeight a, BoneWeight b) {
		var sums = new Dictionary<int, float>();
		addWeight(sums, a.boneIndex0, a.weight0);
		addWeight(sums, a.boneIndex1, a.weight1);
		addWeight(sums, a.boneIndex2, a.weight2);
		addWeight(sums, a.boneIndex3, a.weight3);
		addWeight(sums, b.boneIndex0, b.weight0);
		addWeight(sums, b.boneIndex1, b.weight1);
		addWeight(sums, b.boneIndex2, b.weight2);
		addWeight(sums, b.boneIndex3, b.weight3);
		var list = new List<KeyValuePair<int, float>>(sums);
		list.Sort((x, y) => y.Value != x.Value ? y.Value.CompareTo(x.Value) : x.Key.CompareTo(y.Key));
		float total = 0f;
		for(int i=0; i<list.Count && i<4; i++) total += list[i].Value;
		var bones = new int[4];
		var weights = new float[4];
		for(int i=0; i<list.Count && i<4; i++) {
			bones[i] = list[i].Key;
			weights[i] = total > 0f ? list[i].Value / total : 0f;
		}
		var w = new BoneWeight();
		w.boneIndex0 = bones[0]; w.weight0 = weights[0];
		w.boneIndex1 = bones[1]; w.weight1 = weights[1];
		w.boneIndex2 = bones[2]; w.weight2 = weights[2];
		w.boneIndex3 = bones[3]; w.weight3 = weights[3];
		return w;
	}

	private static void addWeight(Dictionary<int, float> sums, int bone, float weight) {
		if(weight <= 0f) return;
		float have;
		sums.TryGetValue(bone, out have);
		sums[bone] = have + weight * 0.5f;
	}
}
