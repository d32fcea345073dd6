using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// The crystals or keys that burst out of a toy, the quest panel or the bird where a reward is
/// given (prefab "QuestDropController"). It only shows the drop: the caller grants the currency.
/// The object destroys itself when the burst is over.
/// </summary>
public class QuestDropController : MonoBehaviour
{
    public enum ETYPE
    {
        Crystal,
        Key
    }

    private const int MAX_ITEMS = 10;
    private const float FLY_TIME = 1f;
    private const float FADE_TIME = 0.4f;

    [SerializeField] private GameObject _crystalItem;
    [SerializeField] private GameObject _keyItem;
    [SerializeField] private TMP_Text _countText;

    /// <summary>
    /// Shows count items of the type (at most MAX_ITEMS objects); showCount also shows "+count".
    /// </summary>
    public void Load(int count, bool showCount, ETYPE type = ETYPE.Crystal)
    {
        GameObject template = type == ETYPE.Key ? _keyItem : _crystalItem;
        if (_crystalItem != null)
        {
            _crystalItem.SetActive(false);
        }
        if (_keyItem != null)
        {
            _keyItem.SetActive(false);
        }

        if (_countText != null)
        {
            _countText.gameObject.SetActive(showCount);
            _countText.text = "+" + count;
        }

        AudioManager.Instance.PlaySound(type == ETYPE.Key ? "key" : "crystal", false);

        if (template != null)
        {
            int items = Mathf.Clamp(count, 1, MAX_ITEMS);
            for (int i = 0; i < items; i++)
            {
                GameObject item = Instantiate(template, transform);
                item.SetActive(true);
                item.transform.localPosition = Vector3.zero;
                // The items spread in a fan and rise.
                float angle = (i + 0.5f) / items * Mathf.PI;
                Vector3 target = new Vector3(Mathf.Cos(angle) * 1.5f, 2f + Random.Range(0f, 1f), 0f);
                item.transform.DOLocalMove(target, FLY_TIME).SetEase(Ease.OutQuad).SetDelay(i * 0.05f);
            }
        }

        StartCoroutine(DestroyEnumerator());
    }

    private IEnumerator DestroyEnumerator()
    {
        yield return new WaitForSeconds(FLY_TIME + MAX_ITEMS * 0.05f);

        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.DOFade(0f, FADE_TIME);
        }
        yield return new WaitForSeconds(FADE_TIME);

        Destroy(gameObject);
    }
}
