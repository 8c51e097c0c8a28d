// Stand-in of Firebase Cloud Messaging (Firebase.Messaging): after a handler subscribes, it raises
// TokenReceived on the next frame with a registration token it makes.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
	public class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token) { Token = token; }
		public string Token { get; private set; }
	}

	public static class FirebaseMessaging
	{
		static readonly string token = "fcm-" + Guid.NewGuid().ToString("N");
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			add { Engine.Later(() => value(null, new TokenReceivedEventArgs(token))); }
			remove { }
		}
	}
}
