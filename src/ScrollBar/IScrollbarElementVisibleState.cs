/*
 * A contract for a scrollbar element that exposes its ScrollbarElementMain, reads and sets
 * visibility, and carries an AdditionalDistanceMultipiler.
 */
namespace ScrollBar
{
    public interface IScrollbarElementVisibleState
    {
        ScrollbarElementMain ElementMain { get; }
        bool VisibleState { get; }
        void SetVisible(bool state);
        float AdditionalDistanceMultipiler { get; set; }
    }
}
