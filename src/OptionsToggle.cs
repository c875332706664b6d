/*
 * Binds a toggle button to an int preference: Start restores it, and TogglePressed stores it
 * through PlatformOptions, saves, and calls the named method on script.
 */
using UnityEngine;

public class OptionsToggle : MonoBehaviour {
  public UIStateToggleBtn toggleButton;
  public string label;
  public string optionName;
  public UnityEngine.MonoBehaviour script;
  public string method;
  
  void Start () {
    toggleButton.Text = label;
    // The stored value and the toggle state are inverses: a saved 1 selects state 0, and
    // TogglePressed writes 1 minus the state back.
    if ( PlayerPrefs.HasKey( optionName ) ) {
      toggleButton.SetToggleState( 1 - PlayerPrefs.GetInt( optionName ) );
    }
  }

  void TogglePressed () {
    GADebug.Log( "TogglePressed() " + label + " " + optionName + " state = " + ( 1 - toggleButton.ToggleState() ) );
    PlatformOptions.instance.SetInt( optionName, 1 - toggleButton.ToggleState() );
    PlayerPrefs.Save();
    if ( script != null ) {
      script.Invoke( method, 0.0f );
    }
  }
}
