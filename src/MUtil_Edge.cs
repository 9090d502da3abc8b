using System;
using UnityEngine;

/// <summary>
/// An edge is keyed by its sorted vertex pair plus one triangle, so the same vertex pair in two
/// triangles gives two distinct edges.
/// </summary>
public class MUtil_Edge {
	//v1 and v2 are in sorted order, v1<v2, sorting is up to this constructor
	public int v1;
	public int v2;
	//triangleIdx refers to a triangle which shares this edge
	public int triangleIdx;
	//store a cache of the real world center position = midpoint of edge
	public Vector3 centerInWorld;
	public MUtil_Edge(int vv1, int vv2, int triIdx) {
		// A degenerate edge with both ends on one vertex is rejected.
		if(vv1 == vv2) {
			throw new Exception("edge cannot have v1 = v2");
		}
		// Sorting makes (3,7) and (7,3) the same edge, for example both store v1=3, v2=7.
		v1 = vv1<vv2 ? vv1 : vv2;
		v2 = vv1<vv2 ? vv2 : vv1;
		triangleIdx = triIdx;
		centerInWorld = Vector3.zero;
	}
	public override int GetHashCode () {
		// Symmetric XOR is consistent with Equals, since equal edges have identical fields.
		return  v1 ^ v2 ^triangleIdx;
	}
	public override bool Equals(object obj) {
		if(obj is MUtil_Edge) {
			var other = (MUtil_Edge)obj;
			if(triangleIdx != other.triangleIdx) {
				return false;
			}
			if(v1 == other.v1 && v2 == other.v2) {
				return true;
			}
		}
		return false;
	}
}
