using UnityEngine;

/// <summary>
/// Counts a button's cooldown down each frame and shows what is left on its progress bar, full
/// when the cooldown starts and empty when it ends.
/// </summary>
public class ButtonCooldownbar : MonoBehaviour
{
    public float cooldown = 0.0f;       // Seconds left; above zero while cooling down.
    public UIProgressBar progressBar;

    private float duration = 0.0f;

    void Awake()
    {
        if (progressBar == null)
        {
            progressBar = GetComponent<UIProgressBar>();
        }
    }

    void Update()
    {
        if (cooldown > 0.0f)
        {
            cooldown = Mathf.Max(0.0f, cooldown - Time.deltaTime);
            ShowProgress();
        }
    }

    public void SetCooldown(float seconds)
    {
        cooldown = seconds;
        duration = seconds;
        ShowProgress();
    }

    public void StopCooldown()
    {
        cooldown = 0.0f;
        ShowProgress();
    }

    private void ShowProgress()
    {
        if (progressBar != null)
        {
            progressBar.Value = duration > 0.0f ? cooldown / duration : 0.0f;
            progressBar.Hide(cooldown <= 0.0f);
        }
    }
}
