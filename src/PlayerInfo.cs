/*
 * Drives the menu's player header. The money and kill setters write their labels, and
 * UpdateScreenName sets the name's color and the change button. Update watches the panel manager,
 * showing the info root only on listed panels and titling the menu. Enabling pulses both amounts
 * yellow for ten seconds.
 */
using UnityEngine;
using System.Collections;

public class PlayerInfo : MonoBehaviour {
	public UIPanelManager menuPanelManager;
	private UIPanelBase previousPanel;
  
	public GameObject infoRootObject;
  public UIPanelBase[] infoEnabledPanels;
	
	public SpriteText menuTitleLabel;
	public SpriteText moneyAmountLabel;
	public SpriteText killAmountLabel;
  public SpriteText screenNameLabel;
	
	public UIButton screenNameChangebutton;
	
	public Color changeableNameColor;
	public Color unchangeableNameColor;
	
	public int _moneyAmount;
	
	public int moneyAmount
	{
		get { return _moneyAmount; }
		set { _moneyAmount = value;
			      if(moneyAmountLabel != null)
					  {
						    // {0:C} shows the whole-number amount as currency in the current
						    // culture.
						    string formattedValue = string.Format("{0:C}", _moneyAmount);
								moneyAmountLabel.Text = formattedValue;
					  }
				}
	}
	
	public int _killAmount;
	
	public int killAmount
	{
		get { return _killAmount; }
		set { _killAmount = value;
		      if(killAmountLabel != null)
		         killAmountLabel.Text = string.Empty + value;
				}
	}
	
	
	
  void Start () {
    // Recording the starting panel means Update reacts only to later panel changes, not the first
    // one.
    previousPanel = menuPanelManager.CurrentPanel;
  }
	
	public void UpdateScreenName()
	{
		bool canChange = ApplicationState.instance.canChangeScreenName;
		screenNameLabel.Color = canChange ? changeableNameColor : unchangeableNameColor;
		screenNameLabel.Text = ApplicationState.instance.screenName;

		if(!canChange)
		{
			screenNameChangebutton.Text = string.Empty;
			screenNameChangebutton.Hide(true);
		}else
		{
			screenNameChangebutton.Text = GALocalization.Get("CHANGE NAME");
			screenNameChangebutton.Hide(false);
		}
	}

  void Update () {
    if ( infoEnabledPanels == null || infoRootObject == null ) {
      return;
    }
    
    UIPanelBase currentPanel = menuPanelManager.CurrentPanel;
    // The work runs only when the panel changes, not every frame.
    if ( currentPanel != previousPanel )  {
      bool showInfo = false;
      foreach ( UIPanelBase panel in infoEnabledPanels ) {
        if ( panel == currentPanel ) {
          showInfo = true;
          break;
        }
      }
      
      // The info root stays hidden for any panel not in infoEnabledPanels, and for every panel
      // when that array is empty.
      infoRootObject.SetActiveRecursively( showInfo );
      
      if ( menuTitleLabel != null ) {
        // The title is the panel name up to its first space, or the whole name when it has none.
        menuTitleLabel.Text = currentPanel.name.Split(' ')[0] ;
      }
      
      previousPanel = currentPanel;
    }
  }
  
  void OnEnable () {
    StartCoroutine("StartBlink");
  }
  
  private Color fadeColor = Color.yellow;
  private float angle = 0.0f;
  
  IEnumerator StartBlink(){
    // StopBlink ends this loop after ten seconds and restores white to both labels.
    StartCoroutine("StopBlink");

    while(true){
      // The phase advances 360 per second of frame time, whatever the frame rate.
      angle += Time.deltaTime*360.0f;
      fadeColor.a= Utils.CosineValue(angle, 0.5f, 0.5f);
      moneyAmountLabel.SetColor(fadeColor);
      killAmountLabel.SetColor(fadeColor);
      yield return null;
    }
  }
  
  IEnumerator StopBlink()
  {
    float timeBeforeStop = 10.0f;
    yield return new WaitForSeconds(timeBeforeStop);
    StopCoroutine("StartBlink");
    moneyAmountLabel.SetColor(Color.white);
    killAmountLabel.SetColor(Color.white);
  }

}
