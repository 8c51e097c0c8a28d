/*
 * Static logging helper that sends every message to UnityEngine.Debug.Log; printf appends a
 * newline to the format before string.Format, and open and close do nothing.
 */
using UnityEngine;

public static class M2DebugLog
{
    public static void open()
    {
    }

    public static void close()
    {
    }

    public static void print( string str )
    {
        M2DebugLog.Log( str );
    }

    public static void printf( string format, params object[] args )
    {
        var str = string.Format( format + "\n", args );
        
        M2DebugLog.Log( str );
    }

    public static void Log( string str )
    {
        UnityEngine.Debug.Log( str );
    }

    static M2DebugLog()
    {
        M2DebugLog.open();
    }
}
