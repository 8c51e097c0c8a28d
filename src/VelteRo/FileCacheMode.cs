/*
 * UseCDN compares a type with itself, so it always returns true.
 */
namespace VelteRo
{
	public static class FileCacheMode 
	{
		public static bool UseCDN { get { return (typeof(FileCache.FileCache3.CDN) == typeof(FileCache.FileCache3.CDN)); } }
	}
} //namespace VelteRo
