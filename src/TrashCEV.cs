/*
 * Draws trash over a cell in layers: a base prefab with borders, plus one extra prefab when the
 * level is above 1. Both go into the field's shared trash container at the front layer's position.
 * A border shows on each side whose neighbour is missing or has no trash, so adjoining trash cells
 * look merged. When the data level drops, SyncLevel steps the shown level down one at a time,
 * splashing and later destroying each removed layer. Dropping below 1 splashes the base and its
 * borders.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TrashCEV : BaseCellElementView
{
    private TrashCED _trashElement;
    /// <summary>
    /// The level currently drawn. It can lag behind the data level until SyncLevel catches up.
    /// </summary>
    private int _shownLevel;
    private GameObject _lAnim;

    public override void Load(CellView cellView, BaseCellElementData element)
    {
        base.Load(cellView, element);
        _trashElement = element as TrashCED;
        _shownLevel = _trashElement.level;

        GameObject baseResource = Resources.Load<GameObject>("Level/trash");
        // Parented to the field's trash container rather than the cell, then moved in world space
        // to the cell's front layer.
        _baseAnim = Instantiate(baseResource, _view.fieldView.trashView);
        _baseAnim.transform.position = _view.frontLayer.position;

        AddBorder();

        // Level 1 is drawn by the base alone. Each higher level adds a "Level/trash_l<level>"
        // prefab, e.g. level 3 loads "Level/trash_l3".
        if (_shownLevel > 1)
        {
            InitNextLevel();
        }
    }

    private void AddBorder()
    {
        if (_view.data.topCell == null || !_view.data.topCell.hasTrash)
        {
            _baseAnim.transform.Find("border_top").gameObject.SetActive(true);
        }

        if (_view.data.bottomCell == null || !_view.data.bottomCell.hasTrash)
        {
            _baseAnim.transform.Find("border_bottom").gameObject.SetActive(true);
        }

        if (_view.data.leftCell == null || !_view.data.leftCell.hasTrash)
        {
            _baseAnim.transform.Find("border_left").gameObject.SetActive(true);
        }

        if (_view.data.rightCell == null || !_view.data.rightCell.hasTrash)
        {
            _baseAnim.transform.Find("border_right").gameObject.SetActive(true);
        }
    }

    private void InitNextLevel()
    {
        GameObject trashResource = Resources.Load<GameObject>("Level/trash_l" + _shownLevel);
        _lAnim = Instantiate(trashResource);
        _lAnim.transform.SetParent(_view.fieldView.trashView, false);
        _lAnim.transform.position = _view.frontLayer.position;
    }

    public override void OnElementSpecificDataChanged()
    {
        SyncLevel();
    }

    private void SyncLevel()
    {
        // Steps down one level and recurses while the shown level is above 1. Example: shown 3,
        // data 1. Shown becomes 2 and l3 splashes. Then l2 loads, and the recursion drops shown to
        // 1 and splashes l2, while the base stays.
        if (_shownLevel >= 1 && _shownLevel != _trashElement.level)
        {
            _shownLevel--;
            if (_lAnim != null)
            {
                _lAnim.GetComponent<SpriteRenderer>().enabled = false;
                _lAnim.transform.Find("splash").gameObject.SetActive(true);
                // Copied into a local so the coroutine still destroys this layer after _lAnim is
                // replaced by the next level's prefab.
                GameObject destroy = _lAnim;
                SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnSplash(destroy));
            }

            if (_shownLevel > 1)
            {
                InitNextLevel();
                SyncLevel();
            }
        }

        // Also runs after the step-down. At 1 or below, the top prefab's sprite is hidden. Below
        // 1, the base and all four borders switch to their splash children.
        if (_shownLevel <= 1)
        {
            if (_lAnim != null)
            {
                _lAnim.GetComponent<SpriteRenderer>().enabled = false;
                _lAnim.transform.Find("splash").gameObject.SetActive(true);
            }

            if (_shownLevel < 1 && _baseAnim != null)
            {
                _baseAnim.GetComponent<SpriteRenderer>().enabled = false;
                _baseAnim.transform.Find("border_top").GetComponent<SpriteRenderer>().enabled = false;
                _baseAnim.transform.Find("border_bottom").GetComponent<SpriteRenderer>().enabled = false;
                _baseAnim.transform.Find("border_left").GetComponent<SpriteRenderer>().enabled = false;
                _baseAnim.transform.Find("border_right").GetComponent<SpriteRenderer>().enabled = false;
                _baseAnim.transform.Find("border_top").Find("splash").gameObject.SetActive(true);
                _baseAnim.transform.Find("border_bottom").Find("splash").gameObject.SetActive(true);
                _baseAnim.transform.Find("border_left").Find("splash").gameObject.SetActive(true);
                _baseAnim.transform.Find("border_right").Find("splash").gameObject.SetActive(true);
                // The base is destroyed one second later, after the splash.
                SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnBorderSplash());
            }
        }
    }

    private IEnumerator OnSplash(GameObject anim)
    {
        yield return new WaitForSeconds(1f);
        Destroy(anim);
    }

    private IEnumerator OnBorderSplash()
    {
        yield return new WaitForSeconds(1f);
        Destroy(_baseAnim);
    }

    public override void OnDestroyed()
    {
        _view.UnlinkCellElementView(this, _element);
        // Setting 0 skips the step-down and goes straight to splashing any top prefab and the
        // base.
        _shownLevel = 0;
        SyncLevel();
        _trashElement = null;
    }

    public override void OnUpdate()
    {
        // Recomputed on each update because neighbouring trash can change. This only turns borders
        // on, never off.
        AddBorder();
    }

    public override void Clear()
    {
        Object.Destroy(_baseAnim);
        Object.Destroy(_lAnim);
        base.Clear();
    }
}
