/*
 * Builds a building from a flat footprint polygon and hands each part to a MapTileGroup: it
 * extrudes the footprint upward, then takes a wall, a roof-wall band, a foundation and a flat roof
 * from that result. Each part gets a material picked from its name list, using a seed derived from
 * the footprint and height, so the same input picks the same materials. Vertex and face totals are
 * only logged.
 */
using System;
using System.Linq;
using UnityEngine;

public class BuildingGenerator : MonoBehaviour
{
	
	/// <summary>
	/// The material argument is only used for its name in the log line. The caller's vertices array
	/// is changed in place when the roof is built.
	/// </summary>
	public static void CreateBuildingMesh(
		Material material,
		Vector3[] vertices,
		Vector2[] uvs,
		int[] triangles,
		MapTileGroup mapTileGroup,
		string[] wallMatNames, string[] roofWallMatNames, string[] baseMatNames, string[] roofMatNames,
		float buildingHeight = 1f
		)
	{
		// Foundation:
		
		MyMesh mesh = new MyMesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		
		// WALL:

		float foundationHeight = Constants.foundationHeight;
		float roofWallHeight = Constants.roofWallHeight;

		// At least have height for both foundation and roof wall:
		if (buildingHeight < foundationHeight*2 + roofWallHeight*2) {
			// Example: with a foundation height of 1 and a roof wall height of 0.5, any requested
			// height below 3 becomes 3. The next step then lowers it to 2.5, the top of the main
			// wall.
			buildingHeight = foundationHeight*2 + roofWallHeight*2;
		}
		// Substract roofwall height to get the top of the actual wall height:
		buildingHeight -= roofWallHeight;

		Matrix4x4[] matrices = new Matrix4x4[2];
		matrices[0] = Matrix4x4.identity;
		// LookRotation along +Z with unit scale is no rotation, so the second matrix is only a
		// lift of buildingHeight. The extrusion therefore runs from ground level up to the wall
		// top.
		matrices[1] = Matrix4x4.identity * Matrix4x4.TRS(
			new Vector3(0f, buildingHeight, 0f), // position
			Quaternion.LookRotation(new Vector3(0f, 0f, 1f)), // rotation
			Vector3.one // scale
			);

		MyMesh outputMesh = new MyMesh();
		MeshExtrusion.ExtrudeMesh(mesh, outputMesh, matrices, true, true);
		
		int vertexCount = 0;
		int faceCount = 0;

		float wallsLOD = PlatformOptions.instance.GetFloat( PlatformOptions.OPTION_BUILDING_LOD_LEVEL );
		float decoLOD = PlatformOptions.instance.GetFloat( PlatformOptions.OPTION_BUILDING_DETAIL_LOD_LEVEL );
		float roofLOD = PlatformOptions.instance.GetFloat( PlatformOptions.OPTION_BUILDING_ROOF_LOD_LEVEL );

		// The vertex count and the truncated height make this seed. The +50, +55 and +60 offsets
		// below give each part its own pick from the same building's seed.
		int randomSeed = outputMesh.vertices.Length + (int)(buildingHeight * 234f);
		// Random.value runs before this call reseeds the shared generator, so these offsets follow
		// whatever state earlier GetRandomString calls left behind.
		float wallUVOffset = (int)(UnityEngine.Random.value * 8f) / 16f;
		float roofwallUVOffset = (int)(UnityEngine.Random.value * 4f) / 4f;
		
		if (buildingHeight > foundationHeight) {
			MyMesh outputMeshTopHalf = new MyMesh();
			// The wall copy keeps the unclamped heights, while the loop below flattens the
			// original into the foundation band.
			outputMeshTopHalf.vertices = (Vector3[])outputMesh.vertices.Clone();
			outputMeshTopHalf.uv = (Vector2[])outputMesh.uv.Clone();
			outputMeshTopHalf.triangles = (int[])outputMesh.triangles.Clone();
			Vector3[] dVertices = outputMesh.vertices;
			Vector3[] dVerticesTopHalf = outputMeshTopHalf.vertices;
			for (int i=0; i<dVertices.Length; i++) {
				dVertices[i].y = Mathf.Min(dVertices[i].y, foundationHeight);
			}
			outputMesh.vertices = dVertices;
			outputMeshTopHalf.vertices = dVerticesTopHalf;
			Vector2[] outputUVs = outputMesh.uv;
			Vector2[] topHalfUVs = outputMeshTopHalf.uv;
			for (int i=0; i<topHalfUVs.Length; i++) {
				// V becomes 0 or 1 only where it was already at most 0.1 or above it. It is then
				// squeezed into a 1/16-high strip moved by wallUVOffset, and U is scaled by a
				// tenth.
				if (topHalfUVs[i].y > 0.1f)
					topHalfUVs[i].y = 1.0f;
				topHalfUVs[i].x *= 0.1f;

				topHalfUVs[i].y = (topHalfUVs[i].y / 16f) + wallUVOffset;
			}
			outputMesh.uv = outputUVs;
			outputMeshTopHalf.uv = topHalfUVs;
			
			
			
			string wallMatName = GetRandomString(wallMatNames, randomSeed);
			Material wallMat = MaterialManager.instance.GetMaterial(wallMatName, wallsLOD, -15);
			mapTileGroup.AddMeshToGroup(wallMat,
			                            outputMeshTopHalf.vertices,
			                            outputMeshTopHalf.uv,
			                            outputMeshTopHalf.triangles,
			                            "wall", LayerMask.NameToLayer("Building Walls"));
			vertexCount += outputMeshTopHalf.vertexCount;
			faceCount += outputMeshTopHalf.triangles.Length/3;


			{
				MyMesh outputMeshRoofWallTop = new MyMesh();
				outputMeshRoofWallTop.vertices = (Vector3[])outputMeshTopHalf.vertices.Clone();
				outputMeshRoofWallTop.uv = (Vector2[])outputMeshTopHalf.uv.Clone();
				outputMeshRoofWallTop.triangles = (int[])outputMeshTopHalf.triangles.Clone();
				Vector3[] dVerticesRoofWall = outputMeshRoofWallTop.vertices;
				Vector2[] uvRoofWall = outputMeshRoofWallTop.uv;
				for (int i=0; i<dVerticesRoofWall.Length; i++) {
					// The first half of the vertex array is taken as the lower edge and the rest
					// as the upper edge. This sets the band's bottom and top heights and its V
					// range.
					if (i < outputMeshRoofWallTop.vertices.Length/2) {
						dVerticesRoofWall[i].y = buildingHeight - roofWallHeight;
						uvRoofWall[i].y = 0f;
					} else {
						dVerticesRoofWall[i].y = buildingHeight;
						uvRoofWall[i].y = 1f;
					}
										
					// V is squeezed into a quarter-high strip, and roofwallUVOffset moves it in
					// quarter steps.
					uvRoofWall[i].y = (uvRoofWall[i].y / 4f) + roofwallUVOffset;
				}
				outputMeshRoofWallTop.vertices = dVerticesRoofWall;
				outputMeshRoofWallTop.uv = uvRoofWall;
							
				string roofWallMatName = GetRandomString(roofWallMatNames, randomSeed + 50);
				Material roofWallMat = MaterialManager.instance.GetMaterial(roofWallMatName, decoLOD, -15);
				mapTileGroup.AddMeshToGroup(roofWallMat,
				                            outputMeshRoofWallTop.vertices,
				                            outputMeshRoofWallTop.uv,
				                            outputMeshRoofWallTop.triangles,
				                            "roofwall", LayerMask.NameToLayer("Building Roofwalls"));
				vertexCount += outputMeshRoofWallTop.vertexCount;
				faceCount += outputMeshRoofWallTop.triangles.Length/3;
			}
		}
		
		string baseMatName = GetRandomString(baseMatNames, randomSeed + 55);
		Material baseMat = MaterialManager.instance.GetMaterial(baseMatName, decoLOD, -15);
		mapTileGroup.AddMeshToGroup(baseMat,
		                            outputMesh.vertices,
		                            outputMesh.uv,
		                            outputMesh.triangles,
		                            "foundation", LayerMask.NameToLayer("Building Decos"));
		vertexCount += outputMesh.vertexCount;
		faceCount += outputMesh.triangles.Length/3;
		
		// ROOF:
		string roofMatName = GetRandomString(roofMatNames, randomSeed + 60);
		Material roofMat = MaterialManager.instance.GetMaterial(roofMatName, roofLOD, -15);
		for (int i=0; i < vertices.Length; i++) {
			// Raising the caller's footprint to the wall top reuses its triangles and UVs for the
			// roof. It happens after the extrusion, which already used the original heights.
			vertices[i].y = buildingHeight;
		}
		mapTileGroup.AddMeshToGroup(roofMat,
		                            vertices,
		                            uvs,
		                            triangles,
		                            "roof", LayerMask.NameToLayer("Building Roofs"));
		vertexCount += vertices.Length;
		faceCount += triangles.Length/3;
		
		GADebug.Log("Building: "+material.name + " vc=" + vertexCount + " fc=" + faceCount, GADebug.Set.MapMaterials);

	
	}
	
	static string GetRandomString(string[] strings, int seed)
	{
		// Setting the seed on UnityEngine.Random changes its global state, which affects every
		// later random call. The integer Range excludes its upper bound, so any index can come
		// back. An empty array makes Range return 0, and indexing it throws.
		UnityEngine.Random.seed = seed;
		return strings[UnityEngine.Random.Range(0, strings.Length)];
	}
}
