using UnityEngine;

/*
 * AnimationData is used for describing animations should be played by certain assets
 */
public class AnimationData : MonoBehaviour {
    public string animationName; //name of the animation
    /// <summary>
    /// Speed becomes clip length divided by the action duration in seconds.
    /// </summary>
    public bool normalizeSpeed; //if enabled, animation is always stretched to fit the action duration

    // Play modes
    public enum PlayType {
        Cut,
        Smooth,
        Blend
    }
    /// <summary>
    /// Smooth maps to Animation.CrossFade.
    /// </summary>
    public PlayType playType = PlayType.Smooth;

    // Wrap modes
    public enum WrapType {
        Default,
        Once,
        PingPong,       
        Loop,
        /// <summary>
        /// Mapped to WrapMode.ClampForever, holding the last frame.
        /// </summary>
        Clamp
    }
    public WrapType wrapType;
}
