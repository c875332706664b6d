/*
 * Draws a short-lived beam between startPos and endPos, which must be set before Start runs. Start
 * centres the object between the points, aims it along the line, stretches the cylinder child to
 * the distance and scales its UVs to match. Update widens the beam, fades its vertex alpha and
 * scrolls its texture, then destroys it after lifetime seconds.
 */
using UnityEngine;

public class WeaponTrail : MonoBehaviour {
	
	private void Awake() {
		transform.parent = GameController.instance.worldTransform;
	}
	
	public MeshFilter cylinder;
	public float lifetime = 0.5f;
	
	public Vector3 startPos = Vector3.zero;
	public Vector3 endPos = Vector3.zero;
	
	private float lived;
	
	// Use this for initialization
	void Start () {
		Vector3 pos = (startPos+endPos) * 0.5f;
		pos.y = (startPos.y+endPos.y) * 0.5f;
		transform.position = pos;
		transform.forward = (endPos - startPos).normalized;
		
		Vector3 scale = cylinder.transform.localScale;
		// For a mesh 1 unit tall and a 12-unit shot, scale.y is 12, and v is multiplied by
		// 12/scale.x so the texture is not stretched along the beam.
		scale.y = Vector3.Distance(startPos, endPos) / cylinder.mesh.bounds.size.y;
		cylinder.transform.localScale = scale;
		
		Vector2[] uvs = cylinder.mesh.uv;
		for (int i = 0; i < uvs.Length; ++i) {
			uvs[i].y *= scale.y / scale.x;
		}
		
		cylinder.mesh.uv = uvs;
		
		Color[] colors = new Color[cylinder.mesh.vertices.Length];
		for (int i = 0; i < colors.Length; ++i) {
			colors[i] = Color.white;
		}
		
		cylinder.mesh.colors = colors;
	}
	
	// Update is called once per frame
	void Update () {
		lived += Time.deltaTime;
		float lifeFraction = lived / lifetime;
		
		Vector3 scale = transform.localScale;
		// Width grows from 0.5 to 2.0 over the lifetime while alpha falls from 1 to 0, so halfway
		// through it is 1.25 wide at alpha 0.5.
		scale.x = 0.5f + lifeFraction*1.5f;
		scale.y = 0.5f + lifeFraction*1.5f;
		transform.localScale = scale;
		
		Color alphaColor = Color.white;
		alphaColor.a = 1.0f - lifeFraction;
		
		Color[] colors = cylinder.mesh.colors;
		for (int i = 0; i < colors.Length; ++i) {
			colors[i] = alphaColor;
		}
		
		cylinder.mesh.colors = colors;
		cylinder.renderer.material.SetTextureOffset("_MainTex", new Vector2(0, lifeFraction*3f));
		
		if (lived >= lifetime) {
			// The mesh and material copies made above go with the trail.
			Destroy(cylinder.mesh);
			Destroy(cylinder.renderer.material);
			Destroy(gameObject);	
		}
	}
}
