using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The mesh library's job: build points and triangles, weld duplicates, copy into a Mesh, export OBJ and PLY, bend.
/// </summary>
public class MeshJobTests
{
	[Fact]
	public void BuildWeldCopyExportAndBend()
	{
		MeshGenerationBuffer gb = new MeshGenerationBuffer();
		gb.Prepare(8, 12);
		Vector3[] points = { new Vector3(0, 0, 0), new Vector3(0, 3, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 3, 0), new Vector3(1, 3, 0) };
		for (int i = 0; i < points.Length; ++i)
		{
			Assert.Equal(i, gb.AddPoint(points[i], ColorOf(points[i]), Vector3.back, new Vector2(points[i].x, points[i].y / 3)));
		}
		gb.AddTriangle(0, 1, 2);
		gb.AddTriangle(3, 4, 5);
		// A Color32 channel beside the float one: welding must move both, as the mesh gets Color32.
		gb.AllocatColor32s(false);
		gb.CopyColorsInColors32();

		gb.WeldPoints();
		gb.RemoveUnusedPoints();
		Mesh mesh = gb.CopyInMesh(null, true, true);
		Assert.Equal(4, mesh.vertices.Length);
		Assert.Equal(6, mesh.triangles.Length);
		for (int v = 0; v < 4; ++v)
		{
			Assert.Equal((Color32)ColorOf(mesh.vertices[v]), mesh.colors32[v]);
		}

		// A mesh without a tangent channel gets one tangent a vertex, along u (+x).
		MeshGenerationBuffer.OptimizeAndCalculateNormalsTangents(mesh, true);
		Assert.Equal(4, mesh.tangents.Length);
		Assert.All(mesh.tangents, t => Assert.Equal(1, t.x, 3));

		MatchCollection faces = Regex.Matches(gb.MeshToString_OBJ(), @"^f (\d+) (\d+) (\d+)$", RegexOptions.Multiline);
		Assert.Equal(2, faces.Count);
		foreach (Match face in faces)
		{
			for (int g = 1; g <= 3; ++g)
			{
				Assert.InRange(int.Parse(face.Groups[g].Value), 1, 4);
			}
		}

		string ply = Path.GetTempFileName();
		gb.MeshToFile_PLY(ply);
		byte[] bytes = File.ReadAllBytes(ply);
		File.Delete(ply);
		string header = System.Text.Encoding.ASCII.GetString(bytes, 0, 200);
		Assert.StartsWith("ply\nformat binary_little_endian 1.0\nelement vertex 4\n", header);
		Assert.Equal(header.IndexOf("end_header\n") + 11 + 4 * 12 + 2 * 13, bytes.Length);

		// Six control points make three segments over the mesh's height: the bottom follows point 1,
		// the top point 4.
		gb.BendXZ(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 5), new Vector3(3, 0, 5), new Vector3(3, 0, 5) });
		foreach (Vector3 v in gb.CopyInMesh(null, true, true).vertices)
		{
			Vector3 unbent = v - (v.y == 0 ? Vector3.zero : new Vector3(3, 0, 5));
			Assert.True(System.Array.Exists(points, p => (p - unbent).magnitude < 1e-4f), v.ToString());
		}
	}

	static Color ColorOf(Vector3 p)
	{
		return new Color(p.x, p.y / 3, 0, 1);
	}
}
