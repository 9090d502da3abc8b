/*
 * Drives a mesh-editing component through console-style commands and checks the edited mesh arrays
 * against numbers worked out by hand. Quads loads a scene holding two unit quads and returns the
 * component, so getMesh on it sees every later edit. Each test builds a selection of vertices,
 * faces and edges, then sets the edit mode, which decides which part of that selection the next
 * operation uses. The studio tests start picture-taking scenes, press keys, and check the saved
 * image files and which model is shown next.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MeshTests {
	/// <summary>The start with a scene argument.</summary>
	static void StartWith(string scene) {
		// The game is started before the scene is loaded, and one Player.Step lets the loaded
		// scene run once before the caller reads or commands it.
		GameRun.Start();
		Program.LoadAfterLoader(scene);
		Player.Step();
	}

	// The "mesh" scene's two quads side by side facing -z, one a submesh, sharing the edge 1-2:
	// 3-2-5
	// |/|/|
	// 0-1-4
	static MUtil_MeshMaster Quads() {
		StartWith("mesh");
		// The selection command is issued before the instance is fetched, so the returned
		// component already holds the scene's mesh. From the diagram, vertex 0 is (0,0,0), 1 is
		// (1,0,0), 4 is (2,0,0), 3 is (0,1,0), 2 is (1,1,0) and 5 is (2,1,0).
		GameRun.Command("MUtil_MeshMaster.getSelection");
		return (MUtil_MeshMaster)Program.Instance(typeof(MUtil_MeshMaster));
	}

	static void C(string line) { GameRun.Command(line); }

	/// <summary>
	/// Unity's Vector3 == allows a tiny difference, so rounding from transforms and normalising
	/// does not fail the check; the message shows both vectors.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

	/// <summary>Each face's normal from its winding.</summary>
	static Vector3[] FaceNormals(Mesh mesh) {
		Vector3[] v = mesh.vertices;
		int[] t = mesh.triangles;
		// Triangle i uses indices 3i, 3i+1 and 3i+2, and its normal is (b-a) x (c-a), normalised.
		// For triangle 0,3,2 this is (0,1,0) x (1,1,0) = (0,0,-1); reversed to 0,2,3 it is
		// (0,0,1).
		return Enumerable.Range(0, t.Length / 3).Select(i => Vector3.Cross(v[t[i * 3 + 1]] - v[t[i * 3]], v[t[i * 3 + 2]] - v[t[i * 3]]).normalized).ToArray();
	}

	[Fact]
	public void MeshUtilityEditsAndDescribesAMesh() {
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		C("MUtil_MeshMaster.selection.selectVertex 5");
		// The matrix is the identity with m23 = 1, a translation of 1 along z, so vertex 5 moves
		// from (2,1,0) to (2,1,1).
		C("MUtil_MeshMaster.applyToSelection {\"m00\":1,\"m11\":1,\"m22\":1,\"m33\":1,\"m23\":1}");
		Near(new Vector3(2, 1, 1), mesh.vertices[5]);
		string described = GameRun.Output(() => C("print MUtil_MeshMaster.meshDescription"));
		// Six vertices and four triangles: two per quad. Submesh 0 shares vertices 1 and 2 with
		// submesh 1 along their common edge.
		Assert.Contains("vertices: 6\ntriangles: 4\n", described);
		Assert.Contains("submesh 0: 2 triangles  shares verts with submesh(1,)", described);

		C("MUtil_MeshMaster.selection.selectFace 0");
		// Outside faces mode, flipNormals only reports an error, and the next line shows that the
		// triangles are unchanged.
		Assert.Contains("Must be in faces mode", GameRun.Output(() => C("MUtil_MeshMaster.flipNormals")));
		Assert.Equal(new[] { 0, 3, 2, 0, 2, 1 }, mesh.GetTriangles(0));
		C("set MUtil_MeshMaster.meshEditMode faces");
		C("MUtil_MeshMaster.flipNormals");
		// Flipping face 0 swaps the last two indices of its first triangle, from 0,3,2 to 0,2,3.
		Assert.Equal(new[] { 0, 2, 3, 0, 2, 1 }, mesh.GetTriangles(0));
		Near(new Vector3(0, 0, 1), FaceNormals(mesh)[0]);
		// Vertex 3 belongs only to the flipped triangle and now points +z. Vertex 0 is also in the
		// unflipped 0,2,1 and keeps -z.
		Near(new Vector3(0, 0, 1), mesh.normals[3]);
		Near(new Vector3(0, 0, -1), mesh.normals[0]);

		C("set MUtil_MeshMaster.meshEditMode edges");
		C("MUtil_MeshMaster.selection.selectEdge 1 2 1");
		// Splitting edge 1-2 adds a single midpoint, vertex 6, and splits both triangles that use
		// the edge, one in each submesh. That gives 6 + 1 vertices and 4 + 2 triangles.
		C("MUtil_MeshMaster.splitEdges");
		Assert.Contains("vertices: 7\ntriangles: 6\n", master.meshDescription);

		C("MUtil_MeshMaster.recalculateNormals");
		// (0,1,-1) normalised is the normal of the plane through vertices 1, 4 and the raised
		// vertex 5 at (2,1,1): the cross product of (1,0,0) and (1,1,1) is (0,-1,1), up to sign.
		Near(new Vector3(0, 1, -1).normalized, mesh.normals[4]);
		string printed = GameRun.Output(() => { C("MUtil_MeshMaster.printVerts"); C("MUtil_MeshMaster.printTriangles"); });
		Assert.Contains("Vertices (7): 0:(0, 0, 0)\n", printed);
		Assert.Contains("Submesh 1 Triangles (3)\n0:1,6,5\n", printed);
	}

	[Theory]
	[InlineData(MUtil_MeshEditMode.vertices, new[] { 5 })]
	[InlineData(MUtil_MeshEditMode.faces, new[] { 0, 1, 2 })]
	[InlineData(MUtil_MeshEditMode.edges, new[] { 0, 3 })]
	public void SelectionMovesWhatItsModeSelects(MUtil_MeshEditMode mode, int[] moved) {
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		C("MUtil_MeshMaster.selection.selectVertex 5");
		C("MUtil_MeshMaster.selection.selectFace 1");
		C("MUtil_MeshMaster.selection.selectEdge 3 0 0");
		// Unity's Mesh.vertices returns a new array, so before keeps the positions from before the
		// edit.
		Vector3[] before = mesh.vertices;
		// Read row by row, the command's matrix gives y' = -z and z' = y + 1. That is this
		// 90-degree turn about x followed by +1 on z, so a normal of (0,0,-1) turns to (0,1,0).
		Quaternion turn = Quaternion.Euler(90, 0, 0);
		C("set MUtil_MeshMaster.meshEditMode " + mode);
		C("MUtil_MeshMaster.applyToSelection {\"m00\":1,\"m12\":-1,\"m21\":1,\"m23\":1,\"m33\":1}"); // turn, then 1 along z
		for (int i = 0; i < before.Length; i++) {
			bool isMoved = moved.Contains(i);
			Near(isMoved ? turn * before[i] + new Vector3(0, 0, 1) : before[i], mesh.vertices[i]);
			// Every vertex normal starts at (0,0,-1). Normals are turned but not translated, and
			// only for the vertices that moved.
			Near(isMoved ? turn * new Vector3(0, 0, -1) : new Vector3(0, 0, -1), mesh.normals[i]);
		}
	}

	[Theory]
	[InlineData(MUtil_MeshEditMode.edges, 7, 6, 1f, 0.5f)]
	[InlineData(MUtil_MeshEditMode.vertices, 7, 6, 1f, 0.5f)]
	[InlineData(MUtil_MeshEditMode.faces, 9, 9, 0.5f, 0f)]
	public void SplitAddsAMidpointPerEdgeAndATrianglePerUse(MUtil_MeshEditMode mode, int vertices, int triangles, float lastX, float lastY) {
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		C("MUtil_MeshMaster.selection.selectEdge 1 2 1");
		C("MUtil_MeshMaster.selection.selectVertex 1");
		C("MUtil_MeshMaster.selection.selectVertex 2");
		C("MUtil_MeshMaster.selection.selectFace 1");
		C("set MUtil_MeshMaster.meshEditMode " + mode);
		// All selections are made first, and the mode picks one. Edges and vertices both reach
		// edge 1-2, with its midpoint (1,0.5,0). Faces mode takes face 1, triangle 0,2,1, and
		// splits its three edges, so it adds 3 vertices; the last midpoint, between 1 and 0, is
		// (0.5,0,0). Those edges have 2 + 2 + 1 = 5 uses among the triangles, so 4 + 5 = 9
		// triangles.
		C("MUtil_MeshMaster.splitEdges");
		Assert.Equal(vertices, mesh.vertexCount);
		Assert.Equal(triangles * 3, mesh.triangles.Length);
		Near(new Vector3(lastX, lastY, 0), mesh.vertices[vertices - 1]);
		// The new vertex's UV equals its x and y, so the expected UV reuses lastX and lastY.
		Assert.True(new Vector2(lastX, lastY) == mesh.uv[vertices - 1]);
		// Splitting keeps each piece's winding, so every face still faces -z.
		Assert.All(FaceNormals(mesh), n => Near(new Vector3(0, 0, -1), n));
	}

	[Fact]
	public void BakeAppliesTheTransformToTheVertices() {
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		master.transform.rotation = Quaternion.Euler(0, 90, 0); // turned and scaled in the editor; the scene sets (0, 0, 5)
		master.transform.localScale = new Vector3(2, 2, 2);
		// The expected positions are the world points computed before the bake, under rotation,
		// scale 2 and the scene's position.
		Vector3[] world = mesh.vertices.Select(master.transform.TransformPoint).ToArray();
		C("MUtil_MeshMaster.bakeTransform");
		for (int i = 0; i < world.Length; i++) Near(world[i], mesh.vertices[i]);
		// A 90-degree turn about y maps the normal (0,0,-1) to (-1,0,0).
		Near(new Vector3(-1, 0, 0), mesh.normals[0]);
		Near(Vector3.zero, master.transform.position);
		Near(Vector3.one, master.transform.localScale);

		master.transform.localScale = new Vector3(1, 1, -1);
		C("MUtil_MeshMaster.bakeTransform");
		// A negative z scale mirrors the mesh, so both triangles of submesh 0 have their winding
		// reversed: 0,3,2 becomes 0,2,3 and 0,2,1 becomes 0,1,2. Without that, the faces would
		// turn to +x.
		Assert.Equal(new[] { 0, 2, 3, 0, 1, 2 }, mesh.GetTriangles(0));
		Assert.All(FaceNormals(mesh), n => Near(new Vector3(-1, 0, 0), n));
	}

	static void Press(string key) {
		// Each key gets a down and then an up event, with 0.1 s waits so the scene can see both.
		foreach (string state in new[] { "down", "up" }) {
			GameRun.Command("key " + key + " " + state);
			GameRun.Command("wait 0.1");
		}
	}

	[Theory]
	[InlineData("studio")]
	[InlineData("tirestudio")]
	public void StudioSavesThePictureAndShowsTheNext(string scene) {
		bool tires = scene == "tirestudio";
		string[] names = tires ? new[] { "0", "1" } : new[] { "honda_pcx_125", "yamaha_yzf_r6" };
		// Starting a studio scene changes the process working directory, as the next assertion
		// shows. The finally block restores it so later tests resolve paths as before.
		string old = Directory.GetCurrentDirectory();
		try {
			StartWith(scene);
			Assert.Equal(Path.Combine(Application.persistentDataPath, "project"), Directory.GetCurrentDirectory());
			Transform carPos = GameObject.Find("carPos").transform;
			Transform shown = carPos.GetChild(0);
			for (int i = 0; i < 2; i++) {
				if (!tires) Assert.Equal(names[i], carPos.GetChild(0).GetComponent<CarController>().model);
				Press("Space");
				// The paths are relative to the project working directory: tire icons go under the
				// tire resource folders, and other pictures are named after the shown model.
				byte[] png = File.ReadAllBytes(tires ? "Assets/Resources/Tires/" + names[i] + "/icon.png" : names[i] + ".png");
				// Only the file's first four bytes are compared with the expected signature, which
				// is enough to show that an image file was written.
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
				Press("RightArrow");
			}
			Assert.Equal("2\n", GameRun.Output(() => C("print " + (tires ? "TireStudio" : "Studio") + ".current")));
			Assert.Equal(1, carPos.childCount);
			// After two advances the counter is 2, and the old model was replaced rather than
			// added to, so carPos still has one child but a different one.
			Assert.NotSame(shown, carPos.GetChild(0));
		} finally {
			Directory.SetCurrentDirectory(old);
		}
	}
}
