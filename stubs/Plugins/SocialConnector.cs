// Stand-in of the SocialConnector share plug-in: no share sheet; the share is only logged.
using UnityEngine;

namespace SocialConnector
{
	public static class SocialConnector
	{
		public static void Share(string text, string url, string textureUrl) { Debug.Log("SocialConnector.Share: " + text + " " + url + " " + textureUrl); }
	}
}
