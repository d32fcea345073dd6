/*
 * A plain value grouping arrays of acquired and not-applied ids with a first-received flag.
 */
namespace Garmerel.Server
{
    public struct PetSkin
    {
        public int[] aquiredIds;
        public int[] notAppliedIds;
        public bool isFirstReceived;
    }
}
