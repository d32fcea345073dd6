/*
 * Holds one build setting as a type, a key and a string value.
 */
namespace Garmerel.PostBuild.iOS
{ 
	public class BuildSettings
	{

		public BuildSettingsType type;
		public string key;
		public string value;
	}

}
