using UnityEngine;

/// <summary>
/// The tank prefabs that the server's "goadd" names, with the children and components the game's
/// scripts look up; their art is blank.
/// </summary>
public static class Tanks
{
    /// <summary>The model that TankInfo.modelName names; ConfigureMesh moves its turret and gun under the tank's turret.</summary>
    const string Model = "Models/Tank 01";

    public static void Register()
    {
        // "[Tank]NAME": the tank as the server adds it; the server adds or sets the rest
        // (Location, PlayerController, Health, TankInfo, ...).
        Resources.RegisterPrefab("Prefabs/Tank", BuildTank);
        Resources.RegisterPrefab(Model, go =>
        {
            Part("tank_body_01", go.transform);
            GameObject turret = Part("tank_turret_01", go.transform);
            Part("tank_gun_01", turret.transform).transform.localPosition = new Vector3(0f, 0f, 0.3f);
        });
        // Health puts these over the other tanks; the UI camera shows them where the tank is.
        Resources.RegisterPrefab("Prefabs/Healthbar_enemy", HealthBar);
        Resources.RegisterPrefab("Prefabs/Healthbar_friend", HealthBar);
        // What the tanks' battle brings: shots, explosions, wrecks, outposts, transporters, actions.
        Battle.Register();
    }

    static void BuildTank(GameObject go)
    {
        // ConfigureMesh scales the sphere with the model (TankInfo.tankScale, 0.4).
        go.AddComponent<SphereCollider>().radius = 0.1f;

        ObjectInfo info = go.AddComponent<ObjectInfo>();
        info.nameLabel = Ui.Add<SpriteText>("Name Label", go.transform);
        info.nameLabel.transform.localPosition = new Vector3(0f, 0.3f, 0f);
        info.nameLabel.characterSize = 0.1f;

        TankTurret turret = go.AddComponent<TankTurret>();
        turret.turretObject = Ui.Node("Turret", go.transform);
        turret.muzzle = Ui.Node("Muzzle", turret.turretObject.transform).transform;
        turret.muzzle.localPosition = new Vector3(0f, 0.05f, 0.25f);
        turret.muzzleFire = Part("Muzzle Fire", turret.muzzle);

        VehicleController vehicle = go.AddComponent<VehicleController>();
        vehicle.turret = turret;
        vehicle.objectInfo = info;
        vehicle.canTurnInPlace = true;
        vehicle.maxSpeed = 0.3f;
        vehicle.acceleration = 0.3f;
        vehicle.minDriveSpeedWhenTurning = 0.05f;
        vehicle.turnSpeed = 180f;
        vehicle.dust = Ui.Add<ParticleSystem>("Dust", go.transform);
        vehicle.dust.loop = true;
        vehicle.radarBlips = Ui.Add<ParticleSystem>("Radar Blips", go.transform);
        vehicle.radarBlips.loop = true;
        vehicle.tankMarker = Part("Tank Marker", go.transform);
        vehicle.tankMarker.AddComponent<TankHUDScale>();
    }

    /// <summary>A blank mesh with its own material, as the model's parts are.</summary>
    static GameObject Part(string name, Transform parent)
    {
        GameObject part = Ui.Node(name, parent);
        part.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        part.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = name };
        return part;
    }

    static void HealthBar(GameObject go)
    {
        UIProgressBar bar = go.AddComponent<UIProgressBar>();
        bar.renderCamera = Ui.camera;
        bar.Setup(60f, 8f);
        bar.Value = 1f;
        go.AddComponent<EZScreenPlacement>().renderCamera = Ui.camera;
    }
}
