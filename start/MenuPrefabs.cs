using UnityEngine;

/// <summary>
/// The menus' prefabs: the garage's tank models (a TankInfo's modelName: "Garage/Light Tank",
/// "Garage/Medium Tank", "Garage/Heavy Tank"), with the children "tank_turret_01" and "tank_gun_01"
/// as VehicleController.ConfigureMesh finds them, and "Prefabs/GUI/News Item", a list item whose
/// "Text" label the server sets. Their art is blank.
/// </summary>
public static class MenuPrefabs
{
    public static void Register()
    {
        foreach (string model in new[] { "Light Tank", "Medium Tank", "Heavy Tank" })
        {
            Resources.RegisterPrefab("Garage/" + model, go =>
            {
                Part(go);
                GameObject turret = Part(Ui.Node("tank_turret_01", go.transform));
                turret.transform.localPosition = new Vector3(0f, 0.6f, 0f);
                Part(Ui.Node("tank_gun_01", turret.transform)).transform.localPosition = new Vector3(0f, 0.1f, 0.8f);
            });
        }
        Resources.RegisterPrefab("Prefabs/GUI/News Item", go => ListItem(go, ""));
    }

    static GameObject Part(GameObject go)
    {
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = go.name };
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        return go;
    }

    /// <summary>A list item with its text on the child "Text".</summary>
    public static GameObject ListItem(string name, string text)
    {
        return ListItem(new GameObject(name), text);
    }

    static GameObject ListItem(GameObject go, string text)
    {
        UIListItemContainer item = go.AddComponent<UIListItemContainer>();
        item.width = 500f;
        item.height = 40f;
        Ui.Label("Text", go.transform, 0f, 0f, text);
        return go;
    }
}

/// <summary>
/// Names an options row's control after its label ("Sounds Toggle", "Camera Sensitivity Slider"),
/// so that the start's press finds it; OptionsUI sets the label before the row starts.
/// </summary>
public class OptionsRowName : MonoBehaviour
{
    void Start()
    {
        OptionsToggle toggle = GetComponent<OptionsToggle>();
        if (toggle != null)
        {
            toggle.toggleButton.name = toggle.label + " Toggle";
        }
        OptionsSlider slider = GetComponent<OptionsSlider>();
        if (slider != null)
        {
            slider.slider.name = slider.label + " Slider";
        }
    }
}
