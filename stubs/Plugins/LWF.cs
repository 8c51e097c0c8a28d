// Stand-in of the LWF (Lightweight Flash) player plug-in (LWFObject and namespace LWF): no movie is played;
// a loaded movie runs to its end on the next frame and raises its FINISH_LWF handlers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LWF
{
	public class Movie
	{
		public string name { get; internal set; }
		public int currentFrame { get; internal set; }
		public bool playing { get; internal set; }
	}
	public class Button { }
}

public class LWFObject : MonoBehaviour
{
	readonly Dictionary<string, List<Action<LWF.Movie, LWF.Button>>> handlers = new Dictionary<string, List<Action<LWF.Movie, LWF.Button>>>();
	protected readonly LWF.Movie root = new LWF.Movie { name = "_root" };
	public string path { get; private set; }

	public void UseDrawMeshRenderer() { }
	public bool Load(string path, string texturePrefix, string fontPrefix, float zOffset, float zRate, int renderQueueOffset,
		Camera camera, string lwfName, bool autoUpdate, bool useAdditionalColor)
	{
		this.path = path;
		root.playing = true;
		return true;
	}
	public void SetEventHandler(string eventName, Action<LWF.Movie, LWF.Button> handler)
	{
		List<Action<LWF.Movie, LWF.Button>> list;
		if (!handlers.TryGetValue(eventName, out list)) handlers[eventName] = list = new List<Action<LWF.Movie, LWF.Button>>();
		list.Add(handler);
	}
	/// <summary>
	/// This stub ignores instanceName and sets the frame and play state of the root movie; the LWF
	/// plug-in acts on the movie instance of that name.
	/// </summary>
	public void GotoAndPlayMovie(string instanceName, int frameNo) { root.currentFrame = frameNo; root.playing = true; }
	public void StopMovie(string instanceName, bool immortal) { root.playing = false; }

	void LateUpdate()
	{
		if (path == null || !root.playing) return;
		root.playing = false;
		List<Action<LWF.Movie, LWF.Button>> list;
		if (handlers.TryGetValue("FINISH_LWF", out list)) foreach (var h in list.ToArray()) h(root, null);
	}
}
