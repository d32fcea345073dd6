/*
 * Holds three compile-time string constants: a version, a prefix and a file extension.
 */
namespace Garmerel.Native.Crossplatform
{
	public static class SharedPrefs_CONST
	{
		public const string VERSION = "100";
		public const string PREFIX = "Pets_";
		public const string EXTENSION = ".id";
	}
}
