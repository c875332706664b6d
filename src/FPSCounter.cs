/*
 * Averages the frame rate over windows of at least one second and shows it on fpsAvgText when that
 * label is set.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    private int frameCount;
    private float timer;
    private int fps;
    
    public SpriteText fpsAvgText;
    
    void Start()
    {
        frameCount = 0;
        timer = 0;
        fps = 0;
    }
    
    void Update()
    {
        frameCount++;
        timer += Time.deltaTime;
        if(timer>=1)
        {
            // The cast truncates, so 61 frames over 1.02 seconds gives 59 rather than 59.8.
            fps = (int) (frameCount / timer);
            frameCount = 0;
            timer = 0;
            
            if(fpsAvgText!=null){ fpsAvgText.Text = "avg: " + fps; }
        }
    }
}
