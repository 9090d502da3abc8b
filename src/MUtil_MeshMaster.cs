/*
 * Finds the mesh on this object, wraps it in a lazily built MUtil_Selection, forwards edit
 * commands to that selection and then rebuilds a text summary in meshDescription. Every edit first
 * goes through isMeshGoodToModify, which builds the cached selection if it is missing and skips
 * the edit when the object has no mesh. refresh drops the cached mesh and selection so the next
 * selection matches the current mesh. The print methods write the mesh's vertex, bone, UV, normal,
 * color, tangent and triangle arrays to the console as index:value lines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[AddComponentMenu("Mesh/Mesh Master")]
[ExecuteInEditMode]
public class MUtil_MeshMaster : MonoBehaviour {
	/// <summary>
	/// Set from getMesh by the print methods and recalculateNormals just before they read it, and
	/// cleared by refresh, so no method relies on a value left from an earlier call.
	/// </summary>
	private Mesh target; //the mesh this component refers to

    public float normalSize = 0.5f;
    public bool showNormals;
    public bool showFaceNormals;
    public bool showTangents;
    public bool drawBones;
    public bool drawLabels;
    public int printIndex = 0;
    public int uvFieldToTexture;
    public int uvFieldToGenerate;
    public int uvImageSubmesh;
    public int uvImageWidth = 1024;
    public int uvImageHeight = 1024;

    public MUtil_Selection selection;
    public MUtil_MeshEditMode meshEditMode;
    /// <summary>
    /// Rebuilt from scratch by refreshStats after refresh and after each edit, and stays empty
    /// until one of those runs.
    /// </summary>
    public string meshDescription = string.Empty;

    /// <summary>
    /// Returns the cached selection when there is one. Otherwise it builds one over the current
    /// mesh, or logs and returns null when there is neither a MeshFilter nor a SkinnedMeshRenderer,
    /// and callers use that null to skip work.
    /// </summary>
    public MUtil_Selection getSelection() {
        if(selection != null) return selection;

        var mesh = getMesh();
        if(mesh == null) {
            Debug.Log("This object has no mesh. MUtil_MeshMaster component must be attached to an object with a MeshFilter or SkinnedMeshRenderer attached.");
            return null;
        }
        selection = new MUtil_Selection(this, mesh);
        return selection;
    }

    /// <summary>
    /// Both caches are cleared before getSelection, so the new selection is built over whatever
    /// mesh the components hold now, and the stats are built from that same mesh.
    /// </summary>
    public void refresh() {
        target = null;
        selection = null; 
        getSelection();
        refreshStats();
    }
    /// <summary>
    /// The matrix is passed straight to the selection, and the stats are rebuilt afterward so
    /// meshDescription follows the edit.
    /// </summary>
    public void applyToSelection(Matrix4x4 m2) {
        if(!isMeshGoodToModify()) {
            return;
        }
        getSelection().applyToSelection( m2 );
        refreshStats();
    }
    /// <summary>
    /// getSelection runs first so the selection is built lazily, and the null check covers objects
    /// that have no mesh.
    /// </summary>
    public void drawSelection() {
        getSelection();
        if(selection!=null) 
            selection.drawSelection();
    }
    /// <summary>
    /// MeshFilter is checked before SkinnedMeshRenderer, so an object with both uses the filter's
    /// mesh. sharedMesh is returned, so edits change the mesh asset that every user of it shares.
    /// </summary>
    public Mesh getMesh() {
        var mf = GetComponent<MeshFilter>();
        if(mf!=null) return mf.sharedMesh;
        var smr = GetComponent<SkinnedMeshRenderer>();
        if( smr!=null ) return smr.sharedMesh;
        return null;
    }
    /// <summary>
    /// Builds one string of index:value lines and logs it in a single call, so a large mesh shows
    /// up as one console entry.
    /// </summary>
    public void printVerts() {
        target = getMesh();
        var verts = target.vertices;
        string s = string.Empty;
        for(int i=0; i<verts.Length; i++) {
            s+=(i.ToString()+":"+verts[i].ToString("G")+"\n");
        }
        Debug.Log("Vertices ("+verts.Length +"): "+ s);
    }
    public void printBindPoses() {
        target = getMesh();
        var bindposes = target.bindposes;
        string s = string.Empty;
        for(int i=0; i<bindposes.Length; i++) {
            s+=(i.ToString()+":"+bindposes[i].ToString("G")+"\n");
        }
        Debug.Log("bindPoses ("+bindposes.Length +") "+ s);
    }
    public void printBones() {
        var smr = GetComponent<SkinnedMeshRenderer>();
        if(smr!=null) { 
            var bones = smr.bones;
            string s = string.Empty;
            for(int i=0; i<bones.Length; i++) {
                s+=(i.ToString()+":"+bones[i]+"\n");
            }
            Debug.Log("Bones ("+bones.Length +"): "+ s);
        } else {
            Debug.LogError("No SkinnedMeshRenderer component, can't print bones" );
        }
    }
    /// <summary>
    /// Each vertex prints its four (boneIndex, weight) pairs on one line, for example "3:(1, 0.75),
    /// (4, 0.25), (0, 0), (0, 0)".
    /// </summary>
    public void printBoneWeights() {
        target = getMesh();
        var bw = target.boneWeights;
        string s = string.Empty;
        for(int i=0; i<bw.Length; i++) {
            s+=i+":";
            s+= "("+bw[i].boneIndex0+", "+ bw[i].weight0.ToString("G") +"), ";
            s+= "("+bw[i].boneIndex1+", "+ bw[i].weight1.ToString("G") +"), ";
            s+= "("+bw[i].boneIndex2+", "+ bw[i].weight2.ToString("G") +"), ";
            s+= "("+bw[i].boneIndex3+", "+ bw[i].weight3.ToString("G") +")\n";
        }
        Debug.Log("BoneWeights ("+bw.Length +"): "+ s);
    }
    public void printUVs() {
        target = getMesh();
        var _uv = target.uv;
        string s = string.Empty;
        for(int i=0; i<_uv.Length; i++) {
            s+=(i.ToString()+":"+_uv[i]+"\n");
        }
        Debug.Log("UVs: "+ s);
    }
    public void printUV1s() {
        target = getMesh();
        var _uv = target.uv1;
        string s = string.Empty;
        for(int i=0; i<_uv.Length; i++) {
            s+=(i.ToString()+":"+_uv[i]+"\n");
        }
        Debug.Log("UV1s: "+ s);
    }
    public void printUV2s() {
        target = getMesh();
        var _uv = target.uv2;
        string s = string.Empty;
        for(int i=0; i<_uv.Length; i++) {
            s+=(i.ToString()+":"+_uv[i]+"\n");
        }
        Debug.Log("UV2s: "+ s);
    }
    public void printNormals() {
        target = getMesh();
        var normals = target.normals;
        string s = string.Empty;
        for(int i=0; i<normals.Length; i++) {
            s+=(i.ToString()+":"+normals[i]+"\n");
        }
        Debug.Log("Normals: "+ s);
    }
    public void printColors() {
        target = getMesh();
        var colors = target.colors;
        string s = string.Empty;
        for(int i=0; i<colors.Length; i++) {
            s+=(i.ToString()+":"+colors[i]+"\n");
        }
        Debug.Log("Colors: "+ s);
    }
    public void printTangents() {
        target = getMesh();
        var tangents = target.tangents;
        string s = string.Empty;
        for(int i=0; i<tangents.Length; i++) {
            s+=(i.ToString()+":"+tangents[i]+"\n");
        }
        Debug.Log("Tangents: "+ s);
    }
    /// <summary>
    /// Triangle i/3 is read from t[i], t[i+1] and t[i+2], so i=6 prints triangle 2. In the
    /// multi-submesh branch the numbering restarts at 0 for each submesh.
    /// </summary>
    public void printTriangles() {
        target = getMesh();
        if(target.subMeshCount <= 1) {
            var t = target.triangles;
            string s = string.Empty;
            for(int i=0; i<t.Length; i+=3) {
                s+=((i/3) + ":"+t[i]+"," +t[i+1]+"," +t[i+2]+"\n");
            }
            Debug.Log("Triangles ("+(t.Length/3) +"): "+ s);
        } else {
            string s = string.Empty;
            for(int sm=0; sm<target.subMeshCount; sm++) {
                var t = target.GetTriangles(sm);
                s+="Submesh " + sm + " Triangles ("+(t.Length/3) +")\n";
                for(int i=0; i<t.Length; i+=3) {
                    s+=((i/3) + ":"+t[i]+"," +t[i+1]+"," +t[i+2]+"\n");
                }
            }
            Debug.Log(s);
        }
    }
    /// <summary>
    /// The faces-mode check comes after the mesh check, so an object without a mesh returns
    /// quietly, before any log.
    /// </summary>
    public void flipNormals() {
        if(!isMeshGoodToModify()) {
            return;
        }
        Debug.Log("Flipping face normals");
        if(meshEditMode != MUtil_MeshEditMode.faces) {
            Debug.LogError("Must be in faces mode to flip face normals");
            return;
        }
        getSelection().flipTriangles();
        refreshStats();
    }
    public void splitEdges() {
        if(!isMeshGoodToModify()) {
            return;
        }
        getSelection().splitEdges();
        refreshStats();
    }
    public void bakeTransform() {
        if(!isMeshGoodToModify()) {
            return;
        }
        getSelection().bakeTransform();
        refreshStats();
    }
    public void unwrapTextureUVs() {

    }
    public void recalculateNormals() {
        if(!isMeshGoodToModify()) {
            return;
        }
        target = getMesh();
        target.RecalculateNormals();
        refreshStats();
    }
    public void unwrapLightmapUVs() {

    }
    public void drawVisualization() {

    }
    /// <summary>
    /// True when a selection is cached or can be built, which means the object has a mesh.
    /// </summary>
    private bool isMeshGoodToModify() {
        return getSelection() != null;
    }
    /// <summary>
    /// Triangles are counted from mesh.triangles across all submeshes. The channel list keeps a
    /// trailing separator, for example " normals,  uv, ".
    /// </summary>
    private void refreshStats() {
        var mesh = getMesh();
        var nVerts = mesh.vertexCount;
        var nSubMeshes = mesh.subMeshCount;
        var nTris = mesh.triangles.Length /3;
        var hasNormals = mesh.normals.Length>0;
        var hasTangents = mesh.tangents.Length>0;
        var hasColors = mesh.colors.Length>0;
        var hasUVs = mesh.uv.Length>0;
        var hasUV1s = mesh.uv1.Length>0;
        var hasUV2s = mesh.uv2.Length>0;
        var hasBoneWeights = mesh.boneWeights.Length>0;
        var nBindPoses = mesh.bindposes.Length;

        meshDescription = "vertices: " + nVerts + "\ntriangles: " + nTris + "\n";

        string channelStr = string.Empty;
        if(hasNormals)  channelStr += " normals, ";
        if(hasTangents)  channelStr += " tangents, ";
        if(hasColors)  channelStr += " colors, ";
        if(hasUVs)  channelStr += " uv, ";
        if(hasUV1s)  channelStr += " uv1, ";
        if(hasUV2s)  channelStr += " uv2, ";
        if(hasBoneWeights)  channelStr += " bones, ";
        meshDescription += "channels: " + channelStr + "\n";

        var overlaps = findOverlappingSubmeshs();
        meshDescription += "bind poses: "+ nBindPoses + "\n";
        if(nSubMeshes > 1 ) {
            meshDescription += "number of submeshes: "+ nSubMeshes +"\n";
            for(int i=0; i<nSubMeshes; i++) {
                var tris = mesh.GetTriangles(i);
                meshDescription += "   submesh " + i + ": " + tris.Length/3 +" triangles ";
                if(overlaps[i] != null) {
                    meshDescription += " shares verts with submesh(";
                    for(int j=0; j<overlaps[i].Count; j++) {
                        meshDescription += overlaps[i][j]+",";
                    }
                    meshDescription += ")";
                }
                meshDescription += "\n";
            }
        }

        var ren = GetComponent<Renderer>();
        meshDescription += "LightmapIndex:"+ren.lightmapIndex + "\n";
    }

    //index is submesh.  for each submesh, there may or may not be an array of indices, overlaps which indicates >0 shared verts with 2+ submeshes with index value.
    public List<int>[] findOverlappingSubmeshs() {
        // Compares the vertex index sets of each pair of submeshes once, with j<i, and records a
        // shared index in both directions, so neither list ever gets a duplicate. Example: submesh
        // 2 uses {0,1,2} and submesh 0 uses {2,3,4}, so they share {2}. overlaps[2] gets 0 and
        // overlaps[0] gets 2.
        var mesh = getMesh();

        //n lists of overlaps
        List<int>[] overlaps = new List<int>[mesh.subMeshCount];

        //for each submesh index, 
        for(int i=1; i<mesh.subMeshCount; i++) {
            var trisi = mesh.GetTriangles(i);
            //compare with this submesh index against previous submeshes 0 to i-1
            for(int j=0; j<i;j++) {
                // Both sets are rebuilt for each j because IntersectWith shrinks vs1 in place, and
                // a reused set would carry the earlier result into the next comparison.
                var vs1 = new HashSet<int>();
                _addRange(vs1, trisi);

                var vs2= new HashSet<int>();
                _addRange(vs2, mesh.GetTriangles(j)); 
                vs1.IntersectWith(vs2);
                if(vs1.Count>0) {
                    if(overlaps[i]==null) overlaps[i] = new List<int>();
                    overlaps[i].Add(j);
                    if(overlaps[j] == null) overlaps[j] = new List<int>();
                    overlaps[j].Add(i);
                }
            }
        }
        return overlaps;
    }
    public void fixOverlappingSubmeshes() {

    }

    /// <summary>
    /// A vertex index that appears in several triangles is stored once, so the set holds the
    /// distinct vertices a submesh uses.
    /// </summary>
    void _addRange(HashSet<int> addHere, int[] toAdd) {
        foreach(var tri in toAdd) {
            addHere.Add(tri);
        }
    }
}
