// The developers' tool scenes, loaded by the start's argument: "studio" and "tirestudio" (the place "carPos", a
// camera tagged MainCamera with Studio or TireStudio; the blank "Tires/<n>/model" prefabs) run in a project folder
// under the persistent data folder, as the editor runs in the project folder; "mesh" holds one object with two
// quads side by side facing -z, one a submesh, sharing the edge 1-2 (3-2-5 over 0-1-4), and MUtil_MeshMaster.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class Scenes {
	static void RegisterToolScenes() {
		Player.RegisterScene("studio", () => StudioScene(typeof(Studio)));
		Player.RegisterScene("tirestudio", () => StudioScene(typeof(TireStudio)));
		Player.RegisterScene("mesh", MeshScene);
		foreach (string tire in TireFolders()) Player.RegisterPrefab("Tires/" + tire + "/model", () => Make("model", null));
	}

	/// <summary>The tire folders TireStudio shows (its inspector data).</summary>
	static string[] TireFolders() {
		TextAsset data = Resources.Load<TextAsset>("TireStudio");
		return data == null ? new string[0] : JObject.Parse(data.text)["cars"].Select(t => (string)t).ToArray();
	}

	static void StudioScene(System.Type studio) {
		string project = Path.Combine(Application.persistentDataPath, "project");
		foreach (string tire in TireFolders()) Directory.CreateDirectory(Path.Combine(project, "Assets/Resources/Tires", tire));
		Directory.SetCurrentDirectory(project);
		Make("carPos", null);
		Make("Camera", null, typeof(Camera), studio).tag = "MainCamera";
	}

	static void MeshScene() {
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) };
		mesh.uv = mesh.vertices.Select(v => (Vector2)v).ToArray();
		mesh.subMeshCount = 2;
		mesh.SetTriangles(new[] { 0, 3, 2, 0, 2, 1 }, 0);
		mesh.SetTriangles(new[] { 1, 2, 5, 1, 5, 4 }, 1);
		mesh.RecalculateNormals();
		GameObject quads = Make("quads", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(MUtil_MeshMaster));
		quads.GetComponent<MeshFilter>().sharedMesh = mesh;
		quads.transform.position = new Vector3(0, 0, 5);
	}
}
