using UnityEngine;

/// <summary>
/// Every call here does nothing, so callers can keep their Start/End pairs at no cost.
/// </summary>
public class Timing : MonoBehaviour
{
	class Block
	{
		public float start;			// Raw starting time.
		public float end;			// Raw ending time.
		
		public float maxTimePerFrame;	// The max. time this "Block" spent in any given frame.
		
		public int frameStart;		// The frame the timing started.
		public int frameEnd;		// The frame the timing ended.
		
		public int totalFrames;		// Total frames during timing.
		public float cumulative;	// Combined time.
		public float cumulativeByFrames; // Cumulative of maxTimePerFrame.
	}

	public static void Start(string blockName) {}
	
	public static void End(string blockName) {}
	
	/// <summary>
	/// Always -1, so callers can't mistake it for a real timing.
	/// </summary>
	public static float GetTiming(string blockName) { return -1; }

	public static int GetFrames(string blockName) { return -1; }

	public static void EndAndPrint(string blockName) {}
	
	public static void Print(string blockName) {}
	
	public static void PrintAll() {}
}
