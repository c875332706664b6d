/*
 * Static build-wide values: the client version and release flag, the server host and ports, a
 * connection timeout, building height offsets, and the team and enemy colors.
 */
using UnityEngine;

public class Constants : MonoBehaviour
{
	// Constants
	public static string clientVersion = "0.9.9";
	public static bool isRelease = true;
	public static float connectionProblemTimeout = 5.0f;	
	public static string server = "play.gamehost.example";
	public static int serverPort = 3327;
	public static int backupServerPort = 443;
	public static string flurryApiKey = "YOUR_FLURRY_API_KEY";
	public static float foundationHeight = 0.05f;
	public static float roofWallHeight = 0.04f; 
	
	// Colors
	public static Color teamColor = new Color(74.0f/255.0f, 90.0f/255.0f, 179.0f/255.0f, 1.0f);
	public static Color enemyColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
}
