/*
 * Static helpers that show or hide a page by setting its CanvasGroup alpha, raycast blocking and
 * active state, and copy one transform onto another.
 */
using UnityEngine;

public static class BookUtility
{
	public static void ShowPage(GameObject page)
	{
		CanvasGroup comp = page.GetComponent<CanvasGroup>();
		comp.alpha = 1f;
		comp.blocksRaycasts = true;
		page.SetActive(true);
	}

	public static void HidePage(GameObject page)
	{
		CanvasGroup comp = page.GetComponent<CanvasGroup>();
		comp.alpha = 0f;
		comp.blocksRaycasts = false;
		// Making the hidden page the first sibling puts it behind its siblings in UI draw order.
		page.transform.SetAsFirstSibling();
		page.SetActive(false);
	}

	public static void CopyTransform(Transform from, Transform to)
	{
		to.position = from.position;
		to.rotation = from.rotation;
		// Scale is copied as local while position and rotation are world, so world scale matches
		// only under equally scaled parents.
		to.localScale = from.localScale;
	}
}
