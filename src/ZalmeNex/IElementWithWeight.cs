/*
 * Declares a contract for elements that expose a read-only float weight.
 */
namespace ZalmeNex
{
	public interface IElementWithWeight
	{
		float Weight { get; }
	}
}
