/*
 * Builds the options screen at startup. Each preference gets a prefab row, toggle or slider, added
 * to scrollList; the row carries its key, its localized label and, for most, the name of a
 * callback on this object. When the user changes a row, it saves the value and invokes that
 * callback by name, which pushes the stored setting into the music, camera, sensitivity, shader,
 * render or texture systems. Start also runs four of those callbacks once, so saved settings take
 * effect without the user touching the screen. The remaining handlers respond to buttons by
 * showing credits or opening configured web pages.
 */
using UnityEngine;
using System.Collections;

public class OptionsUI : MonoBehaviour {
  public MenuScrollList scrollList;
	
	void Start () {
    if ( scrollList == null ) {
      GADebug.Error( "OptionsUI: scrollList is null! Cannot populate options." );
      return;
    }
    
    // Sounds gets no callback, so its row only stores the preference.
    AddToggleOption( PlatformOptions.OPTION_SOUNDS, GALocalization.Get( "Sounds" ) );
    // Callback names are passed as strings and later run through Invoke, so renaming any callback
    // method breaks its row without a compile error.
    AddToggleOption( PlatformOptions.OPTION_MUSIC, GALocalization.Get( "Ambient Sounds" ), this, "MusicCallback" );
    AddToggleOption( PlatformOptions.OPTION_INVERT_X, GALocalization.Get( "Invert Camera X Axis" ), this, "InvertXCallback" );
    AddToggleOption( PlatformOptions.OPTION_INVERT_Y, GALocalization.Get( "Invert Camera Y Axis" ), this, "InvertYCallback" );
    AddSliderOption( PlatformOptions.OPTION_SENSITIVITY, GALocalization.Get( "Camera Sensitivity" ), this, "SensitivityCallback" );
    AddToggleOption( PlatformOptions.OPTION_HIGH_SHADER_QUALITY, GALocalization.Get( "Advanced Visual Effects" ), this, "ShaderQualityCallback" );
    AddToggleOption( PlatformOptions.OPTION_HIGH_RENDER_QUALITY, GALocalization.Get( "HD Rendering" ), this, "RenderQualityCallback" );
    AddToggleOption( PlatformOptions.OPTION_HIGH_QUALITY_TEXTURES, GALocalization.Get( "High Texture Quality" ), this, "TextureQualityCallback" );
    
    // Only these four are applied here; shader, render and texture quality change only when their
    // toggles are pressed.
    MusicCallback();
    InvertXCallback();
    InvertYCallback();
    SensitivityCallback();
  }
  
  /// <summary>
  /// If the prefab lacks OptionsToggle, the copy is destroyed and nothing is added. Fields are set
  /// before the new row's Start runs, so Start sees this label and key.
  /// </summary>
  void AddToggleOption( string optionName, string optionLabel, UnityEngine.MonoBehaviour script = null, string method = null ) {
    GameObject toggle = (GameObject)Instantiate ( ResourceSystem.Load( "Prefabs/GUI/Options Toggle Element" ) );
    OptionsToggle tog = toggle.GetComponent<OptionsToggle>();
    if ( tog == null ) {
      GADebug.Error( "Failed to get OptionToggle from Options Toggle Element!" );
      Destroy( toggle );
      return;
    }
    
    tog.label = optionLabel;
    tog.optionName = optionName;
    // Without a script, the row keeps the prefab's own script and method values.
    if ( script != null ) {
      tog.script = script;
      tog.method = method;
    }
    
    scrollList.AddItem( toggle );
  }
  
  /// <summary>
  /// Same steps as AddToggleOption, using the slider prefab and OptionsSlider.
  /// </summary>
  void AddSliderOption( string optionName, string optionLabel, UnityEngine.MonoBehaviour script = null, string method = null ) {
    GameObject slider = (GameObject)Instantiate ( ResourceSystem.Load( "Prefabs/GUI/Options Slider Element" ) );
    OptionsSlider sl = slider.GetComponent<OptionsSlider>();
    if ( sl == null ) {
      GADebug.Error( "Failed to get OptionsSlider from Options Slider Element!" );
      Destroy( slider );
      return;
    }
    
    sl.label = optionLabel;
    sl.optionName = optionName;
    if ( script != null ) {
      sl.script = script;
      sl.method = method;
    }
    
    scrollList.AddItem( slider );
  }

  void MusicCallback () {
    // Does nothing when no MusicHandler exists.
    if ( MusicHandler.instance != null ) {
      if ( PlatformOptions.instance.GetBoolean( PlatformOptions.OPTION_MUSIC ) ) {
        MusicHandler.instance.state = MusicHandler.State.Play;
      }
      else {
        MusicHandler.instance.state = MusicHandler.State.Stop;
      }
    }
  }
  
  void InvertXCallback () {
    GameCamera.instance.invertX = PlatformOptions.instance.GetBoolean( PlatformOptions.OPTION_INVERT_X );
  }
  
  void InvertYCallback () {
    GameCamera.instance.invertY = PlatformOptions.instance.GetBoolean( PlatformOptions.OPTION_INVERT_Y );
  }
  
  void SensitivityCallback () {
    PlatformOptions.instance.SetSensitivity();
  }
  
  void ShaderQualityCallback () {
    PlatformOptions.instance.SetShaderQuality();
  }
  
  void RenderQualityCallback () {
    PlatformOptions.instance.SetRenderCamera();
  }
  
  void TextureQualityCallback () {
    StartCoroutine( ChangeTextureQuality() );
  }
  
  /// <summary>
  /// The wait dialog stays up until SetTextureQuality returns, and is then destroyed.
  /// </summary>
  IEnumerator ChangeTextureQuality () {
    GameObject waitDialog = Dialog.ShowWaitDialog();
    yield return null; // give the dialog a frame to appear
    yield return null; // give the dialog a frame to appear
    PlatformOptions.instance.SetTextureQuality();
    Destroy( waitDialog );
  }
  
  void CreditsButtonPressed () {
    GADebug.Log( "CreditsButtonPressed()" );
    string message = "[#ff0000]Global Tank Wars[#000000]\nCredits.";
    Dialog.Show( message, "Credits", false, true, null, null, null, null );
  }
  
  void PrivacyPolicyButtonPressed () {
    GADebug.Log( "PrivacyPolicyButtonPressed()" );
    Utils.ShowWebView( "Privacy Policy", Configuration.cfg.PrivacyPolicyURL );
  }
  
  void EULAButtonPressed () {
    GADebug.Log( "EULAButtonPressed()" );
    Utils.ShowWebView( "EULA", Configuration.cfg.EULAURL );
  }
  
  void LoginButtonPressed () {
    GADebug.Log( "LoginButtonPressed()" );
  }
  
  void HelpButtonPressed () {
    GADebug.Log( "HelpButtonPressed()" );
    Utils.ShowWebView( "Help", Configuration.cfg.HELPURL );
  }
  
  void FeedbackButtonPressed () {
    GADebug.Log( "FeedbackButtonPressed()" );
    Utils.ShowWebView( "Feeback", Configuration.cfg.FEEDBACKURL );
  }
}
