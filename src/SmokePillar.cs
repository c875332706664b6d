/*
 * Builds and animates a procedural smoke column mesh. Awake lays out numPoints rings of segments+1
 * vertices up to height, with UVs, alpha colours and two triangles per quad between neighbouring
 * rings, then adds a MeshFilter and a BoxCollider. Before each render, UpdateVertices moves a set
 * of spherical deformers up the column and recomputes each wobbling ring, with a radius lerped
 * from minRadius at the bottom toward maxRadius near the top. It pushes vertices near a deformer
 * outward and scrolls the V coordinate, and UpdateMesh then uploads the arrays. vertexStep spreads
 * the vertex work over several passes.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SmokePillar : MonoBehaviour {
	
	public int vertexStep = 1;
	public int numPoints = 50;
	public int segments = 8;
	public float height = 10;
	public float minRadius = 0.25f;
	public float maxRadius = 1.0f;
	public float wobbleSpeed = 1.0f;
	public float wobbleAmount = 0.1f;
	public float uvXMul = 4;
	public float uvYMul = 10;
	public float uvYAnimSpeed = 1.0f;
	
	public int numDeformers = 8;
	public float deformerRaiseSpeed = 0.2f;
	public float deformerAdditionalSpeed = 0.2f;
	public float deformerPhaseMultiplier = 0.3133f;
	public float deformerBaseRadius = 0.5f;
	public float deformerMoveRadius = 0.25f;
	
	public float deformDistPower = 0.2f;
	public float deformDistXMul = 7.5f;
	public float deformDistYMul = 7.5f;
	
	private int currentVertexStep;
	private Vector3[] vertices;
	private int[] faces;
	private Vector2[] uvs;
	private Color[] colors;
	private Vector3[] deformers;
	private MeshFilter meshFilter;
		
	private void Awake() {
		// Guards against going past the vertex limit of a mesh with 16-bit indices.
		if (numPoints*segments > 65000) {
			GADebug.Error("SmokePillar would generate too many vertices! Destroing...");
			Destroy(this);
			return;
		}
		
		// Each ring has segments+1 vertices, and the extra one sits on the first one's position so
		// the seam can carry u = uvXMul instead of wrapping to 0. The defaults give 50 × 9 = 450
		// vertices.
		vertices = new Vector3[numPoints*(segments+1)];
		uvs = new Vector2[numPoints*(segments+1)];
		colors = new Color[numPoints*(segments+1)];
		
		int currentVertex = 0;
		for (int point = 0; point < numPoints; ++point) {
			for (int seg = 0; seg < segments + 1; ++seg) {
				float p = ((float)point) / numPoints;
				float s = ((float)seg) / segments;
				
				vertices[currentVertex] = new Vector3();
				
				Vector2 uv = new Vector2();
				uv.x = s * uvXMul;
				uv.y = p * uvYMul;
				uvs[currentVertex] = uv;
				
				colors[currentVertex].a = 1.0f;
				colors[currentVertex].a = 0.5f + 0.5f*Mathf.Sin(p*2);
				
				++currentVertex;
			}
		}
		
		// (numPoints-1) bands × segments quads × 2 triangles × 3 indices, which is 49 × 8 × 6 =
		// 2352 for the defaults.
		faces = new int[(numPoints - 1) * segments * 2 * 3];
		
		int currentFace = 0;
			
		for (int point = 0; point < numPoints - 1; ++point) {
			for (int seg = 0; seg < segments; ++seg) {
				// With 8 segments, point 0 and seg 0 give the quad 0, 1, 10, 9, because each ring
				// is 9 vertices long.
				int lowerLeft = point*(segments+1) + seg;
				int lowerRight = point*(segments+1) + seg + 1;
				int upperRight = (point+1)*(segments+1) + seg + 1;
				int upperLeft = (point+1)*(segments+1) + seg;
				
				faces[currentFace++] = lowerLeft;
				faces[currentFace++] = lowerRight;
				faces[currentFace++] = upperRight;
				faces[currentFace++] = lowerLeft;
				faces[currentFace++] = upperRight;
				faces[currentFace++] = upperLeft;
			}
		}
		
		deformers = new Vector3[numDeformers];
		
		meshFilter = gameObject.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = new Mesh();
		
		// Make sure vertex step doesn't matter, we want a full board first (vertexstep 1)
		int oldVertexStep = vertexStep;
		vertexStep = 1;
		UpdateVertices();
		vertexStep = oldVertexStep;
		
		UpdateMesh();
		// Triangles are assigned after the vertices are uploaded, since Mesh checks indices
		// against the current vertex count.
		meshFilter.sharedMesh.triangles = faces;
		
		meshFilter.sharedMesh.Optimize();
		
		gameObject.AddComponent<BoxCollider>();
	}
	
	/// <summary>
	/// Runs once for each camera that renders the object, so the animation and the vertexStep
	/// counter advance on every camera pass.
	/// </summary>
	void OnWillRenderObject() {
		UpdateVertices();
		UpdateMesh();
	}
		
	void UpdateVertices() {
		Vector3 vert;
		for (int i = 0; i < numDeformers; ++i) {
			float x = Mathf.Sin(i*0.438f + Time.time * 0.14583f);
			// Each deformer rises faster by deformerAdditionalSpeed per index and starts offset by
			// i × deformerPhaseMultiplier. It wraps at height and is then scaled by 1.15, so with
			// height 10 its y runs from 0 up to 11.5.
			float y = (Time.time * (deformerRaiseSpeed + i * deformerAdditionalSpeed) + i * deformerPhaseMultiplier) % height * 1.15f;
			float z = Mathf.Cos(i*0.574f + Time.time * 0.23234f);
			x *= deformerMoveRadius;
			z *= deformerMoveRadius;
			deformers[i] = new Vector3(x, y, z);
		}
		
		int currentVertex = 0;
		int verticesUpdated = 0;
		for (int point = 0; point < numPoints; ++point) {
			float p = ((float) point) / numPoints;
			float radius = Mathf.Lerp(minRadius, maxRadius, p);
			
			for (int seg = 0; seg < segments + 1; ++seg) {
				
				// The ring's last vertex closes it on the first, with the same wobble.
				float sx = seg;
				if (sx >= segments) { sx = 0; }
				
				float s = sx / segments;
				float angle = sx * Mathf.PI * 2 / segments;
				// With wobbleAmount 0.1 this is 0.9 + 0.1·sin, so r stays between 0.8 and 1.0 of
				// the ring radius.
				float r = radius * Mathf.Lerp(1, Mathf.Sin(p * 4.7659f + s * 3.14159f + Time.time * wobbleSpeed),
					wobbleAmount);
				vert.x = r * Mathf.Sin(angle);
				vert.y = p * height;
				vert.z = r * Mathf.Cos(angle);
				
				// With vertexStep 3, one pass recomputes the vertices whose running index mod 3
				// equals currentVertexStep, and the rest keep their old positions. vertexStep must
				// be at least 1, or the modulo throws.
				if (verticesUpdated % vertexStep == currentVertexStep) {
					vert.x = r * Mathf.Sin(angle);
					vert.y = p * height;
					vert.z = r * Mathf.Cos(angle);
				
					// Deform
					for (int i = 0; i < numDeformers; ++i) {
						Vector3 diff = vert - deformers[i];
						float diffDist = diff.magnitude;
						float deformRad = deformerBaseRadius;
						deformRad *= r;
						
						// Only vertices within deformerBaseRadius × r of a deformer move. They are
						// pushed straight away from it out to a surface whose radius a sine and
						// cosine of the push direction make lumpy.
						if (diffDist < deformRad) {
							Vector3 diffDir = diff.normalized;
							deformRad += (deformRad - diffDist) * r * deformDistPower * (Mathf.Sin(diffDir.x*deformDistXMul) +
								Mathf.Cos(diffDir.y*deformDistYMul));
							
							float diffLength = deformRad - diffDist;
							vert += diffDir*diffLength;
						}
					}
					
					vertices[currentVertex] = vert;	
				}
					
				// V scrolls on every pass for every vertex, including those skipped by vertexStep,
				// so the texture keeps moving at uvYAnimSpeed per second.
				uvs[currentVertex].y -= uvYAnimSpeed*Time.deltaTime;
				
				++currentVertex;
				++verticesUpdated;
			}
		}
		
		currentVertexStep = (currentVertexStep+1) % vertexStep;
	}
		
	void UpdateMesh() {
		meshFilter.sharedMesh.vertices = vertices;
		meshFilter.sharedMesh.uv = uvs;
		meshFilter.sharedMesh.colors = colors;
	}
}
