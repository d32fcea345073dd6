/*
 * Enumerates four kinds of build setting value, from linker flags to single-valued flags.
 */
namespace Garmerel.PostBuild.iOS
{
    public enum BuildSettingsType
    {
        LD_FLAGS,
        C_FLAGS,
        HEADER_SEARCH_PATHS,
        SINGLE_VALUED_FLAG
    }
}
