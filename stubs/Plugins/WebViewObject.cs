// Stand-in of the WebView plug-in (WebViewObject): no page is shown; it keeps the URL, margins and
// visibility it is given and logs them.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> callback;
	public string Url { get; private set; }
	public int[] Margins { get; private set; } = new int[4];
	public bool Visibility { get; private set; }

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
	{
		callback = cb;
		Debug.Log("WebViewObject.Init");
	}
	public void SetMargins(int left, int top, int right, int bottom)
	{
		Margins = new[] { left, top, right, bottom };
		Debug.Log(string.Format("WebViewObject.SetMargins: left={0} top={1} right={2} bottom={3}", left, top, right, bottom));
	}
	public void LoadURL(string url)
	{
		Url = url;
		Debug.Log("WebViewObject.LoadURL: " + url);
	}
	public void SetVisibility(bool v)
	{
		Visibility = v;
		Debug.Log("WebViewObject.SetVisibility: " + v);
	}
	void OnDestroy()
	{
		Debug.Log("WebViewObject destroyed: " + Url);
	}
}
