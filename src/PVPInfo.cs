/*
 * Shows the PvP match state. The score setters refresh the kill and loss labels and the victory
 * text, and make a changed score blink for ten seconds. Setting roundTime starts a countdown
 * coroutine that subtracts real elapsed clock time about once a second and starts a red pulsing
 * blink under 30 seconds. All blinks read angle, which FixedUpdate advances, so they pulse in
 * step.
 */
using UnityEngine;
using System.Collections;

public class PVPInfo : MonoBehaviour {
	public SpriteText ourScoreLabel;
	public SpriteText theirScoreLabel;
	public SpriteText roundTimeLabel;
	public SpriteText victoryLabel;
	public SpriteText fundsLabel;
    
  private float _maxScore;
  public float maxScore {
    get { return _maxScore; }
    set { _maxScore = value; SetVictoryStatus(); }
  }
  
  private float _ourCurrentScore;
  public float ourCurrentScore {
    get 
    { return _ourCurrentScore; }
    set 
    { if(_ourCurrentScore!=value)
      {
        // Stopping both the blink and its stop timer before restarting makes a new change restart
        // the ten-second window: changes at 0 s and 4 s keep it blinking until 14 s.
        StopCoroutine("StartBlinkTeamScore");
        StopCoroutine("StopBlinkTeamScore");
        StartCoroutine("StartBlinkTeamScore");
      }
      _ourCurrentScore = value; SetVictoryStatus();
    
    }
  }
  
  private float _theirCurrentScore;
  public float theirCurrentScore {
    get { return _theirCurrentScore; }
    set { if(_theirCurrentScore!=value)
          {
            StopCoroutine("StartBlinkEnemyScore");
            StopCoroutine("StopBlinkEnemyScore");
            StartCoroutine("StartBlinkEnemyScore");
          }    
          _theirCurrentScore = value; SetVictoryStatus(); }
  }
  
  private float _roundTime;
  private System.DateTime lastUpdate;
  private bool blinkTime;
  /// <summary>
  /// Setting roundTime clears the victory text, resets the clock and blink state, and restarts the
  /// countdown, so only one countdown runs; resetting lastUpdate keeps the first tick from
  /// subtracting stale time.
  /// </summary>
  public float roundTime {
    get { return _roundTime; }
    set 
    { 
      _roundTime = value;
      victoryLabel.Text = string.Empty;
      lastUpdate = System.DateTime.Now;
      blinkTime = false;
      StopCoroutine("StartBlinkTime");
      roundTimeLabel.SetColor(Color.white);
      roundTimeLabel.gameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
      StopCoroutine("StartCountDown");
      StartCoroutine("StartCountDown");
    }
  }
  
  private float _funds;
  public float funds {
    get { return _funds; }
    set { _funds = value; 
      // {0:C} formats funds as currency in the current culture.
      string formattedValue = string.Format("{0:C}", _funds);
      fundsLabel.Text = GALocalization.Get ("FUNDS EARNED: ") +  formattedValue;
    
    }
  }
  
	void Start () {
    if ( ourScoreLabel == null ) {
      GADebug.Error("ourScoreLabel is null");
    }
    
    if ( theirScoreLabel == null ) {
      GADebug.Error("theirScoreLabel is null");
    }
    
    if ( roundTimeLabel == null ) {
      GADebug.Error("roundTimeLabel is null");
    }
    
    if ( victoryLabel == null ) {
      GADebug.Error("victoryLabel is null");
    }
    
    if ( fundsLabel == null ) {
      GADebug.Error("fundsLabel is null");
    }
  }
	
  private float angle = 0.0f;
  private float timeInterval = 1.0f;

	void FixedUpdate () {
    // Each fixed step adds 15 to the shared blink phase.
    angle += 15.0f;
  }
	
  /// <summary>
  /// A tie, including 0 to 0, reads as a draw.
  /// </summary>
  void SetVictoryStatus () {
    if ( theirCurrentScore > ourCurrentScore ) {
      victoryLabel.Text = GALocalization.Get("LOST BATTLE");
    }
    else if ( theirCurrentScore < ourCurrentScore ) {
      victoryLabel.Text = GALocalization.Get("VICTORY");
    }
    else {
      victoryLabel.Text = GALocalization.Get("DRAW");
    }
    
    ourScoreLabel.Text = GALocalization.Get("KILLS: ") + _ourCurrentScore + "/" + maxScore + string.Empty;
    theirScoreLabel.Text = GALocalization.Get("LOSSES: ") + _theirCurrentScore + "/" + maxScore + string.Empty;
  }
  
  /// <summary>
  /// Re-enabling starts the countdown again while time remains, and the blink when under 30
  /// seconds remain, because disabling stops the coroutines.
  /// </summary>
  void OnEnable () {
    ourScoreLabel.SetColor(Color.white);
    theirScoreLabel.SetColor(Color.white);
    
    // lastUpdate isn't reset here, so the next tick also subtracts the time spent disabled.
    if(_roundTime > 0.0f)
      StartCoroutine("StartCountDown");
    
    if(_roundTime < 30.0f)
      StartCoroutine("StartBlinkTime");
    else
    {
      roundTimeLabel.SetColor(Color.white);  
      roundTimeLabel.gameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
    }
  }
  
  IEnumerator StartCountDown()
  {
    while(true)
    {
      // Measuring with the clock rather than counting waits keeps the timer right when a wait runs
      // long: a 1.3 s gap subtracts 1.3, not 1.
      System.DateTime currentTime = System.DateTime.Now;
      System.TimeSpan deltaTime = currentTime.Subtract( lastUpdate );
      lastUpdate = currentTime;
      
      if(_roundTime > 0.0f)
      {
        _roundTime-=(float)deltaTime.TotalSeconds;
        roundTimeLabel.Text = Utils.FormatTime(roundTime, false, true, true);        
        // blinkTime makes this start the blink only once per round, at the first tick under 30 s.
        if(_roundTime < 30.0f && !blinkTime)
        {
          blinkTime = true;
          StartCoroutine("StartBlinkTime");
        }
      }    
      else if(_roundTime <= 0.0f)
      {  
          GADebug.Log("PVPInfo::StartCountDown PVP Ended");
          // Clamps a negative remainder to zero and ends the loop; after this, only setting
          // roundTime starts the countdown again.
          _roundTime = 0.0f;
          roundTimeLabel.Text = "00:00";
          break;
      } 
      yield return new WaitForSeconds(timeInterval);
    }
    
  }
  
  IEnumerator StartBlinkTeamScore()
  {
    // Keeps the label's current RGB and animates only alpha.
    Color fadeColor = ourScoreLabel.color;
  
    // The paired stop coroutine ends this loop after ten seconds and sets the label back to white.
    StartCoroutine("StopBlinkTeamScore");    
    
    while(true){
      fadeColor.a = Utils.CosineValue(angle, 0.5f, 0.5f);
      ourScoreLabel.SetColor(fadeColor);
      yield return null;
    }
  
  }
  
  IEnumerator StopBlinkTeamScore()
  {
    float timeBeforeStop = 10.0f;
    yield return new WaitForSeconds(timeBeforeStop);
    StopCoroutine("StartBlinkTeamScore");
    ourScoreLabel.SetColor(Color.white);
  }
  
  IEnumerator StartBlinkEnemyScore()
  {
    Color fadeColor = theirScoreLabel.color;
    StartCoroutine("StopBlinkEnemyScore");    
    
    while(true){
      fadeColor.a = Utils.CosineValue(angle, 0.5f, 0.5f);
      theirScoreLabel.SetColor(fadeColor);
      yield return null;
    }

  }
  
  IEnumerator StopBlinkEnemyScore()
  {
    float timeBeforeStop = 10.0f;
    yield return new WaitForSeconds(timeBeforeStop);
    StopCoroutine("StartBlinkEnemyScore");    
    theirScoreLabel.SetColor(Color.white);
  }
  
  IEnumerator StartBlinkTime()
  {
    // Unlike the score blinks, this one has no stop timer; it ends when roundTime is set or the
    // component is disabled.
    Color fadeColor = Color.red;
    
    while(true)
    {
      fadeColor.a = Utils.CosineValue(angle, 0.7f, 0.3f);
      roundTimeLabel.SetColor(fadeColor);
      // Alpha and scale come from the same value, so the label grows as it becomes more opaque.
      float scale = (Utils.CosineValue(angle, 0.7f, 0.3f) + 0.8f);
      roundTimeLabel.gameObject.transform.localScale = new Vector3(scale,scale,scale);
      yield return null;
    }
  }
}
