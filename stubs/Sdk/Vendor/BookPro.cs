// Stand-in for the page-curl book asset's BookPro, as the game's modified copy used it (ExpandedPage,
// LoadByBlocks); the page-curl rendering is not rebuilt, pages are only shown and hidden.
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A book of papers. CurrentPaper is the paper whose front is the open right page; the back of the paper
/// before it is the open left page. Papers from StartFlippingPaper to EndFlippingPaper can be turned.
/// </summary>
public class BookPro : MonoBehaviour
{
    public Paper[] papers = new Paper[0];

    public int StartFlippingPaper = 0;

    public int EndFlippingPaper = 1;

    public bool interactable = true;

    /// <summary>
    /// Raised after each turned page.
    /// </summary>
    public UnityEvent OnFlip = new UnityEvent();

    [SerializeField]
    private int _currentPaper;

    private readonly Paper _expandedPage = new Paper();

    public int CurrentPaper
    {
        get { return _currentPaper; }
        set
        {
            _currentPaper = Mathf.Clamp(value, 0, papers.Length);
            UpdatePages();
        }
    }

    /// <summary>
    /// The two open sides: Back is the left page, Front the right page (null where the book has no page).
    /// </summary>
    public Paper ExpandedPage
    {
        get
        {
            _expandedPage.Back = _currentPaper > 0 && _currentPaper - 1 < papers.Length ? papers[_currentPaper - 1].Back : null;
            _expandedPage.Front = _currentPaper < papers.Length ? papers[_currentPaper].Front : null;
            return _expandedPage;
        }
    }

    private void Start()
    {
        UpdatePages();
    }

    /// <summary>
    /// Keeps just enough papers for blockCount blocks of content (each side that holds children is one block)
    /// and stops the flipping at the last of them; the papers after it are hidden.
    /// </summary>
    public void LoadByBlocks(int blockCount)
    {
        int blocks = 0;
        int needed = 0;
        while (needed < papers.Length && blocks < blockCount)
        {
            blocks += Mathf.Max(1, SidesWithContent(papers[needed]));
            needed++;
        }

        EndFlippingPaper = Mathf.Clamp(needed - 1, StartFlippingPaper, Mathf.Max(StartFlippingPaper, papers.Length - 1));
        for (int i = needed; i < papers.Length; i++)
        {
            SetSide(papers[i].Front, false);
            SetSide(papers[i].Back, false);
        }
        CurrentPaper = Mathf.Clamp(_currentPaper, StartFlippingPaper, EndFlippingPaper + 1);
    }

    /// <summary>
    /// Shows the open left and right pages and hides the others.
    /// </summary>
    internal void UpdatePages()
    {
        for (int i = 0; i < papers.Length; i++)
        {
            SetSide(papers[i].Back, i == _currentPaper - 1);
            SetSide(papers[i].Front, i == _currentPaper);
        }
    }

    private static int SidesWithContent(Paper paper)
    {
        int sides = 0;
        if (paper.Front != null && paper.Front.transform.childCount > 0)
            sides++;
        if (paper.Back != null && paper.Back.transform.childCount > 0)
            sides++;
        return sides;
    }

    private static void SetSide(GameObject side, bool visible)
    {
        if (side != null && side.activeSelf != visible)
            side.SetActive(visible);
    }
}
