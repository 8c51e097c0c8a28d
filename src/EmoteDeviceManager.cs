/*
 * Pairs EmotePlayer.requireDevice with releaseDevice through a loaded flag, so repeated Load or
 * Unload calls do nothing, and finalization also unloads.
 */
using UnityEngine;

public class EmoteDeviceManager
{
	private bool _loaded = false;
	
	public EmoteDeviceManager()
	{
	}
	
	~EmoteDeviceManager()
	{
		Unload();
	}
	
	public void Load()
	{
		if ( _loaded )
			return;
		
		EmotePlayer.requireDevice();
		_loaded = true;
	}
	
	public void Unload()
	{
		if ( !_loaded )
			return;
		
		EmotePlayer.releaseDevice();
		_loaded = false;
	}
	
	public bool loaded
	{
		get{ return _loaded; }
	}
}
