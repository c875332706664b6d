/*
 * Registers builders for prefab paths with Resources: tanks and props first, then two options-menu
 * rows, each with its row script, a child control calling back into that script and an
 * OptionsRowName.
 */
using UnityEngine;

/// <summary>
/// The prefabs the game loads through Resources, with the components its scripts look up; their
/// art is blank.
/// </summary>
public static class Prefabs
{
    public static void Register()
    {
        Tanks.Register();
        Props.Register();
        Resources.RegisterPrefab("Prefabs/GUI/Options Toggle Element", go =>
        {
            OptionsToggle toggle = go.AddComponent<OptionsToggle>();
            toggle.toggleButton = Ui.Add<UIStateToggleBtn>("Toggle", go.transform);
            toggle.toggleButton.scriptWithMethodToInvoke = toggle;
            // The callback is found by name through Invoke, so this string must match the script's
            // method name.
            toggle.toggleButton.methodToInvoke = "TogglePressed";
            go.AddComponent<OptionsRowName>();
        });
        Resources.RegisterPrefab("Prefabs/GUI/Options Slider Element", go =>
        {
            OptionsSlider slider = go.AddComponent<OptionsSlider>();
            slider.slider = Ui.Add<UISlider>("Slider", go.transform);
            slider.slider.scriptWithMethodToInvoke = slider;
            slider.slider.methodToInvoke = "SliderChanged";
            // Set from code, the value changes without running the callback.
            slider.slider.Value = 0.5f;
            go.AddComponent<OptionsRowName>();
        });
    }
}
