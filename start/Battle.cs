using UnityEngine;

/// <summary>
/// The battle's prefabs: the shot effect with its explosions, trail and flash, the wreck's fire and ash,
/// the outpost and its stars, the transporter and its label, the air strike that the server's
/// actions play, and the ability icons. The server names them in "goadd" ("[Effects/ShootEffect]",
/// "[Outpost]", "[Transporter]", "[Actions/Air Strike]") or the game's components load them. Art is
/// blank.
/// </summary>
public static class Battle
{
    public static void Register()
    {
        // Shooting makes one under the player's tank for each of its shots; the server adds one
        // under another tank when that tank shoots.
        Resources.RegisterPrefab("Prefabs/Effects/ShootEffect", go => go.AddComponent<ShootEffect>());
        // A hit on a tank: three explosions one after another (MultiExplosion) and a flash; a shot
        // that ends on a wall or the ground: one explosion and a flash.
        Resources.RegisterPrefab("Prefabs/Explosions/TankHit", go =>
        {
            go.AddComponent<MultiExplosion>();
            Flash(go, 10f);
        });
        Resources.RegisterPrefab("Prefabs/Explosions/BuildingHit", go =>
        {
            Blast(go);
            Flash(go, 5f);
        });
        // One blast of MultiExplosion, with debris that flies apart until the blast ends.
        Resources.RegisterPrefab("Prefabs/Explosions/Explosion", go =>
        {
            Blast(go);
            Model("Debris", go.transform, Prism(5, 0.02f, 0.02f)).AddComponent<MeshExploder>();
        });
        // The shell's trail from the muzzle to the hit: a cylinder one unit long along the trail.
        Resources.RegisterPrefab("Prefabs/Effects/WeaponTrail", go =>
        {
            WeaponTrail trail = go.AddComponent<WeaponTrail>();
            GameObject cylinder = Model("Cylinder", go.transform, Prism(8, 0.005f, 1f));
            cylinder.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            trail.cylinder = cylinder.GetComponent<MeshFilter>();
        });
        // ObjectBurn puts it on a wreck.
        Resources.RegisterPrefab("Prefabs/Effects/Fire 1", go =>
        {
            go.AddComponent<ParticleSystem>().loop = true;
            go.AddComponent<MeshRenderer>();
        });
        // PlayerController puts it on the player's wreck.
        Resources.RegisterPrefab("Prefabs/Effects/Ash", go => { });

        Resources.RegisterPrefab("Prefabs/Outpost", BuildOutpost);
        // Outpost makes numStars of them and places them over itself on the UI camera.
        Resources.RegisterPrefab("Prefabs/Outpost Star", go =>
        {
            AutoSprite star = go.AddComponent<AutoSprite>();
            star.renderCamera = Ui.camera;
            star.Setup(16f, 16f);
            go.AddComponent<EZScreenPlacement>().renderCamera = Ui.camera;
            go.AddComponent<RotateTowardsUICamera>();
            go.AddComponent<BoxCollider>();
        });

        // The server sets its Transporter's target, places and times; the plane wobbles under it.
        Resources.RegisterPrefab("Prefabs/Transporter", go =>
        {
            go.AddComponent<Transporter>();
            Model("Plane", go.transform, Prism(4, 0.1f, 0.6f)).AddComponent<PlaneAnimator>();
        });
        // Shown on the HUD while a transporter comes (Transporter puts it under "Ingame GUI Panel").
        Resources.RegisterPrefab("Prefabs/Transporter Label", go =>
        {
            go.transform.localPosition = new Vector3(0f, 200f, 0f);
            SpriteText label = go.AddComponent<SpriteText>();
            label.renderCamera = Ui.camera;
            label.Text = "TRANSPORTER ARRIVING";
        });

        // What an action of the server plays: a plane with its "Fly" animation (ActionHandler plays
        // the AnimationData's animation on the object's Animation).
        Resources.RegisterPrefab("Prefabs/Actions/Air Strike", go =>
        {
            Model("Plane", go.transform, Prism(4, 0.1f, 0.6f));
            go.AddComponent<Animation>().AddClip("Fly", 2f);
        });

        // The icons that the server gives the abilities (Ability.icon).
        foreach (string icon in new[] { "Cannon", "Repair" })
        {
            Resources.Register("Textures/Abilities/" + icon, () => new Texture2D(64, 64) { name = icon });
        }
    }

    /// <summary>
    /// "[Outpost]NAME": the model, its name and conquer button placed over it on the UI camera, and
    /// its name seen from afar through the game camera. The server sets the Outpost's name, stars and
    /// state.
    /// </summary>
    static void BuildOutpost(GameObject go)
    {
        Model("Outpost Model", go.transform, Prism(6, 0.15f, 0.3f));
        Outpost outpost = go.AddComponent<Outpost>();

        UIButton conquer = Ui.Button("Conquer Button", go.transform, 0f, 0f, "CONQUER", outpost, "HandleConquerButton");
        conquer.Setup(120f, 32f);
        conquer.renderer.enabled = false;
        conquer.gameObject.AddComponent<EZScreenPlacement>().renderCamera = Ui.camera;
        conquer.gameObject.AddComponent<RotateTowardsUICamera>();
        outpost.conquerButton = conquer;

        SpriteText name = Ui.Label("Outpost Name", go.transform, 0f, 0f);
        name.renderer.enabled = false;
        outpost.nameText = name.gameObject.AddComponent<EZScreenPlacement>();
        outpost.nameText.renderCamera = Ui.camera;
        name.gameObject.AddComponent<RotateTowardsUICamera>();

        SpriteText far = Ui.Label("Outpost Far Name", go.transform, 0f, 0.5f);
        far.characterSize = 0.1f;
        outpost.farName = far;
    }

    /// <summary>A blast that Explosion plays and removes when it is over.</summary>
    static void Blast(GameObject go)
    {
        go.AddComponent<ParticleSystem>().duration = 1f;
        go.AddComponent<Explosion>();
    }

    /// <summary>The blast's light, rising to <paramref name="intensity"/> and back (LightAnimator).</summary>
    static void Flash(GameObject go, float intensity)
    {
        go.AddComponent<Light>().intensity = 0f;
        LightAnimator animator = go.AddComponent<LightAnimator>();
        animator.maxIntensity = intensity;
        animator.explosionLightTime = 0.5f;
    }

    static GameObject Model(string name, Transform parent, Mesh mesh)
    {
        GameObject go = Ui.Node(name, parent);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = name };
        return go;
    }

    /// <summary>A tube of <paramref name="sides"/> faces round the y axis, centred, each face a quad of its own.</summary>
    static Mesh Prism(int sides, float radius, float height)
    {
        Vector3[] vertices = new Vector3[sides * 4];
        Vector2[] uv = new Vector2[sides * 4];
        int[] triangles = new int[sides * 6];
        for (int i = 0; i < sides; i++)
        {
            float a = 2f * Mathf.PI * i / sides, b = 2f * Mathf.PI * (i + 1) / sides;
            Vector3 p = new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
            Vector3 q = new Vector3(Mathf.Cos(b) * radius, 0f, Mathf.Sin(b) * radius);
            Vector3 up = new Vector3(0f, height * 0.5f, 0f);
            int v = i * 4;
            vertices[v] = p - up; vertices[v + 1] = p + up; vertices[v + 2] = q + up; vertices[v + 3] = q - up;
            uv[v] = new Vector2(0f, 0f); uv[v + 1] = new Vector2(0f, 1f); uv[v + 2] = new Vector2(1f, 1f); uv[v + 3] = new Vector2(1f, 0f);
            int t = i * 6;
            triangles[t] = v; triangles[t + 1] = v + 1; triangles[t + 2] = v + 2;
            triangles[t + 3] = v; triangles[t + 4] = v + 2; triangles[t + 5] = v + 3;
        }
        Mesh mesh = new Mesh { name = "Prism", vertices = vertices, uv = uv, triangles = triangles };
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        return mesh;
    }
}
