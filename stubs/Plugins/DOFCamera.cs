// Stand-in for the depth-of-field image effect (DOFCamera) the game's camera uses: a component that keeps
// its setting (DOFChange, set by src/Gamecamera.cs) and renders nothing.
using UnityEngine;

public class DOFCamera : MonoBehaviour
{
    /// <summary>The focal distance of the effect.</summary>
    public float DOFChange;
}
