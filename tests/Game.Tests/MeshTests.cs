using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MeshTests {
	// Two quads side by side facing -z, one a submesh, sharing the edge 1-2:
	// 3-2-5
	// |/|/|
	// 0-1-4
	static MUtil_MeshMaster Quads() {
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) };
		mesh.uv = mesh.vertices.Select(v => (Vector2)v).ToArray();
		mesh.subMeshCount = 2;
		mesh.SetTriangles(new[] { 0, 3, 2, 0, 2, 1 }, 0);
		mesh.SetTriangles(new[] { 1, 2, 5, 1, 5, 4 }, 1);
		mesh.RecalculateNormals();
		GameObject go = new GameObject("quads", typeof(MeshFilter), typeof(MeshRenderer), typeof(MUtil_MeshMaster));
		go.GetComponent<MeshFilter>().sharedMesh = mesh;
		return go.GetComponent<MUtil_MeshMaster>();
	}

	static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

	static string Output(Action action) {
		TextWriter old = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); } finally { Console.SetOut(old); }
		return output.ToString();
	}

	/// <summary>Each face's normal from its winding.</summary>
	static Vector3[] FaceNormals(Mesh mesh) {
		Vector3[] v = mesh.vertices;
		int[] t = mesh.triangles;
		return Enumerable.Range(0, t.Length / 3).Select(i => Vector3.Cross(v[t[i * 3 + 1]] - v[t[i * 3]], v[t[i * 3 + 2]] - v[t[i * 3]]).normalized).ToArray();
	}

	[Fact]
	public void MeshUtilityEditsAndDescribesAMesh() {
		GameRun.Start();
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		master.getSelection().selectVertex(5);
		master.applyToSelection(Matrix4x4.TRS(new Vector3(0, 0, 1), Quaternion.identity, Vector3.one));
		Near(new Vector3(2, 1, 1), mesh.vertices[5]);
		Assert.Contains("vertices: 6\ntriangles: 4\n", master.meshDescription);
		Assert.Contains("submesh 0: 2 triangles  shares verts with submesh(1,)", master.meshDescription);

		master.meshEditMode = MUtil_MeshEditMode.faces;
		master.getSelection().selectFace(0);
		master.flipNormals();
		Assert.Equal(new[] { 0, 2, 3, 0, 2, 1 }, mesh.GetTriangles(0));

		master.meshEditMode = MUtil_MeshEditMode.edges;
		master.getSelection().selectEdge(1, 2, 1);
		master.splitEdges();
		Assert.Contains("vertices: 7\ntriangles: 6\n", master.meshDescription);

		master.transform.position = new Vector3(0, 0, 5);
		master.bakeTransform();
		Near(new Vector3(0, 0, 5), mesh.vertices[0]);
		Near(Vector3.zero, master.transform.position);

		master.recalculateNormals();
		Near(new Vector3(0, 1, -1).normalized, mesh.normals[4]);
		Assert.Equal(new[] { new[] { 1 }, new[] { 0 } }, master.findOverlappingSubmeshs().Select(l => l.ToArray()));

		string printed = Output(() => { master.printVerts(); master.printTriangles(); });
		Assert.Contains("Vertices (7): 0:(0, 0, 5)\n", printed);
		Assert.Contains("Submesh 1 Triangles (3)\n0:1,6,5\n", printed);

		MUtil_MeshMaster noMesh = new GameObject("empty", typeof(MUtil_MeshMaster)).GetComponent<MUtil_MeshMaster>();
		Assert.Contains("This object has no mesh.", Output(() => Assert.Null(noMesh.getSelection())));
	}

	[Theory]
	[InlineData(MUtil_MeshEditMode.vertices, new[] { 5 })]
	[InlineData(MUtil_MeshEditMode.faces, new[] { 0, 1, 2 })]
	[InlineData(MUtil_MeshEditMode.edges, new[] { 0, 3 })]
	public void SelectionMovesWhatItsModeSelects(MUtil_MeshEditMode mode, int[] moved) {
		GameRun.Start();
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		MUtil_Selection selection = master.getSelection();
		selection.selectVertex(5);
		selection.selectFace(1);
		selection.selectEdge(3, 0, 0);
		Vector3[] before = mesh.vertices;
		Quaternion turn = Quaternion.Euler(90, 0, 0);
		master.meshEditMode = mode;
		master.applyToSelection(Matrix4x4.TRS(new Vector3(0, 0, 1), turn, Vector3.one));
		for (int i = 0; i < before.Length; i++) {
			bool isMoved = moved.Contains(i);
			Near(isMoved ? turn * before[i] + new Vector3(0, 0, 1) : before[i], mesh.vertices[i]);
			Near(isMoved ? turn * new Vector3(0, 0, -1) : new Vector3(0, 0, -1), mesh.normals[i]);
		}
	}

	[Fact]
	public void FlipReversesTheWindingOfTheSelectedFacesInFacesMode() {
		GameRun.Start();
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		master.getSelection().selectFace(0);
		master.flipNormals();
		Assert.Equal(new[] { 0, 3, 2, 0, 2, 1 }, mesh.GetTriangles(0));

		master.meshEditMode = MUtil_MeshEditMode.faces;
		master.flipNormals();
		Assert.Equal(new[] { 0, 2, 3, 0, 2, 1 }, mesh.GetTriangles(0));
		Near(new Vector3(0, 0, 1), FaceNormals(mesh)[0]);
		Near(new Vector3(0, 0, 1), mesh.normals[3]);
		Near(new Vector3(0, 0, -1), mesh.normals[0]);
	}

	[Theory]
	[InlineData(MUtil_MeshEditMode.edges, 7, 6, 1f, 0.5f)]
	[InlineData(MUtil_MeshEditMode.vertices, 7, 6, 1f, 0.5f)]
	[InlineData(MUtil_MeshEditMode.faces, 9, 9, 0.5f, 0f)]
	public void SplitAddsAMidpointPerEdgeAndATrianglePerUse(MUtil_MeshEditMode mode, int vertices, int triangles, float lastX, float lastY) {
		GameRun.Start();
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		MUtil_Selection selection = master.getSelection();
		selection.selectEdge(1, 2, 1);
		selection.selectVertex(1);
		selection.selectVertex(2);
		selection.selectFace(1);
		master.meshEditMode = mode;
		master.splitEdges();
		Assert.Equal(vertices, mesh.vertexCount);
		Assert.Equal(triangles * 3, mesh.triangles.Length);
		Near(new Vector3(lastX, lastY, 0), mesh.vertices[vertices - 1]);
		Assert.True(new Vector2(lastX, lastY) == mesh.uv[vertices - 1]);
		Assert.All(FaceNormals(mesh), n => Near(new Vector3(0, 0, -1), n));
	}

	[Fact]
	public void BakeAppliesTheTransformToTheVertices() {
		GameRun.Start();
		MUtil_MeshMaster master = Quads();
		Mesh mesh = master.getMesh();
		master.transform.position = new Vector3(1, 2, 3);
		master.transform.rotation = Quaternion.Euler(0, 90, 0);
		master.transform.localScale = new Vector3(2, 2, 2);
		Vector3[] world = mesh.vertices.Select(master.transform.TransformPoint).ToArray();
		master.bakeTransform();
		for (int i = 0; i < world.Length; i++) Near(world[i], mesh.vertices[i]);
		Near(new Vector3(-1, 0, 0), mesh.normals[0]);
		Near(Vector3.one, master.transform.localScale);

		master.transform.localScale = new Vector3(1, 1, -1);
		master.bakeTransform();
		Assert.Equal(new[] { 0, 2, 3, 0, 1, 2 }, mesh.GetTriangles(0));
		Assert.All(FaceNormals(mesh), n => Near(new Vector3(-1, 0, 0), n));
	}

	[Fact]
	public void EdgesAndTrianglesAreEqualByTheirKeys() {
		Assert.Equal(new MUtil_Edge(3, 7, 1), new MUtil_Edge(7, 3, 1));
		Assert.Equal(new MUtil_Edge(3, 7, 1).GetHashCode(), new MUtil_Edge(7, 3, 1).GetHashCode());
		Assert.NotEqual(new MUtil_Edge(3, 7, 1), new MUtil_Edge(3, 7, 2));
		Assert.NotEqual(new MUtil_Edge(3, 7, 1), new MUtil_Edge(3, 8, 1));
		Assert.Throws<Exception>(() => new MUtil_Edge(4, 4, 0));

		Assert.Equal(new MUtil_Tri { submesh = 1, subTriIdx = 0, idx = 2 }, new MUtil_Tri { submesh = 1, subTriIdx = 5, idx = 2 });
		Assert.NotEqual(new MUtil_Tri { submesh = 1, idx = 2 }, new MUtil_Tri { submesh = 0, idx = 2 });
		Assert.NotEqual(new MUtil_Tri { submesh = 1, idx = 2 }, new MUtil_Tri { submesh = 1, idx = 3 });
	}

	static void Press(KeyCode key) {
		GameRun.Command("key " + key + " down");
		Player.Step();
		GameRun.Command("key " + key + " up");
		Player.Step();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StudioSavesThePictureAndShowsTheNext(bool tires) {
		GameRun.Start();
		Player.Run(2f);
		string[] names = tires ? new[] { "1", "2" } : ApplicationController.instance.cars.Take(2).Select(c => c.model).ToArray();
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")), old = Directory.GetCurrentDirectory();
		int width = Screen.width, height = Screen.height;
		Directory.CreateDirectory(dir);
		if (tires) foreach (string t in names) {
			Player.RegisterPrefab("Tires/" + t + "/model", () => Scenes.Make("model", null));
			Directory.CreateDirectory(Path.Combine(dir, "Assets/Resources/Tires", t)); // the project's folder of the tire
		}
		// the studio's own scene: a camera and the place the model is shown at
		Player.RegisterScene("studio", () => {
			Scenes.Make("carPos", null);
			GameObject camera = Scenes.Make("Camera", null, typeof(Camera), tires ? typeof(TireStudio) : typeof(Studio));
			camera.tag = "MainCamera";
			if (tires) camera.GetComponent<TireStudio>().cars = names;
			else camera.GetComponent<Studio>().cars = names;
		});
		try {
			Directory.SetCurrentDirectory(dir);
			Screen.width = 64; // a small screen keeps the pictures quick to save
			Screen.height = 48;
			Player.LoadLevel("studio");
			Player.Step();
			Transform carPos = GameObject.Find("carPos").transform;
			Transform shown = carPos.GetChild(0);
			for (int i = 0; i < 2; i++) {
				if (!tires) Assert.Equal(names[i], carPos.GetChild(0).GetComponent<CarController>().model);
				Press(KeyCode.Space);
				byte[] png = File.ReadAllBytes(tires ? "Assets/Resources/Tires/" + names[i] + "/icon.png" : names[i] + ".png");
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
				Press(KeyCode.RightArrow);
			}
			Assert.Equal(1, carPos.childCount);
			Assert.NotSame(shown, carPos.GetChild(0));
		} finally {
			Directory.SetCurrentDirectory(old);
			Screen.width = width;
			Screen.height = height;
		}
	}
}
