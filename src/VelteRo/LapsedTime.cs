/*
 * Measures time in Util.CurrentTimeMillis units. Past counts from Start, and Lapse counts from the
 * previous Lapse or Start, so Start must run first.
 */
using UnityEngine;

namespace VelteRo
{
public static class LapsedTime 
{
	private static long startTime;
	private static long lastTime;
	public static void Start() 
	{
		startTime = Util.CurrentTimeMillis();
		lastTime = startTime;
	}

	public static long Lapse() 
	{
		long currentTime = Util.CurrentTimeMillis();
		long ret = currentTime - lastTime;
		lastTime = currentTime;
		return ret;
	}
	
	public static long Past()
	{
		long currentTime = Util.CurrentTimeMillis();
		return currentTime - startTime;
	}
	
	
}
}
