/*
 * Shows a web view for five seconds, removes it for five, and shows it again for five, all from a
 * coroutine that Start launches. Each open creates a GameObject with a WebViewObject component,
 * keeps it in the single field, sets margins of 100 on every side, loads a fixed page and shows
 * it. Each close destroys what the field holds and then clears the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zalnelin
{
	public class Manager : MonoBehaviour
	{
		private WebViewObject webViewObject;
		private static Action<string> axn;

		void Start ()
		{
			StartCoroutine (Run ());
		}

		IEnumerator Run ()
		{
			OpenWebView ();
			yield return new WaitForSeconds (5.0f);

			CloseWebView ();
			yield return new WaitForSeconds (5.0f);

			OpenWebView ();
			yield return new WaitForSeconds (5.0f);

			CloseWebView ();
		}

		void OpenWebView ()
		{
			this.webViewObject = (new GameObject ("WebViewObject")).AddComponent<WebViewObject> ();
			this.webViewObject.Init (cb: (msg) => { 
				Debug.Log (msg);
			});

			int top = 100;
			int left = 100;
			int bottom = 100;
			int right = 100;

			this.webViewObject.SetMargins (left, top, right, bottom);
			this.webViewObject.LoadURL ("http://m.yahoo.co.jp");
			this.webViewObject.SetVisibility (true);
		}

		void CloseWebView ()
		{
			UnityEngine.Object.Destroy (this.webViewObject);
			this.webViewObject = null;
		}
	}
}
