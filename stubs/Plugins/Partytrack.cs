// Stand-in of the Partytrack ad-tracking plug-in: no tracking; the start is only logged.
using UnityEngine;

public static class Partytrack
{
	public static void start(int appId, string appKey) { Debug.Log("Partytrack.start: " + appId); }
}
