using UnityEngine;

/// <summary>
/// Identifies one triangle by its submesh and index.
/// </summary>
public class MUtil_Tri {
	//store for each tri of a mesh, index and submesh index
	public int submesh;
	public int subTriIdx;
	public int idx;
	public MUtil_Tri() {}
	public override bool Equals(object obj) {
		if(obj is MUtil_Tri) {
			var other = (MUtil_Tri)obj;
			// Equality ignores subTriIdx, and so does the hash.
			if(submesh == other.submesh && idx == other.idx) {
				return true;
			}
		}
		return false;
	}
    //hashing function that is repeatable for a particular value
	public override int GetHashCode () {
		// XOR of the two fields that equality compares, so swapped values give the same hash, for
		// example (1,2) and (2,1).
		return  submesh.GetHashCode() ^idx.GetHashCode();
	}
}
