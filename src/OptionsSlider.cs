/*
 * Binds a UISlider to a float preference: Start shows the label and any saved value, and
 * SliderChanged saves the new value and calls the named method on script.
 */
using UnityEngine;

public class OptionsSlider : MonoBehaviour {
  public UISlider slider;
  public string label;
  public string optionName;
  public UnityEngine.MonoBehaviour script;
  public string method;
  
  void Start () {
    slider.Text = label;
    if ( PlayerPrefs.HasKey( optionName ) ) {
      slider.Value = PlayerPrefs.GetFloat( optionName );
    }
  }

  void SliderChanged () {
    PlayerPrefs.SetFloat( optionName, slider.Value );
    PlayerPrefs.Save();
    if ( script != null ) {
      script.Invoke( method, 0.0f );
    }
  }
}
