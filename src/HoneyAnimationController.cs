/*
 * Keeps a list of registered honey cell views; AnimateHoneyCells has an empty body and does not
 * read it.
 */
using System.Collections.Generic;

public class HoneyAnimationController {

	private List<HoneyCEV> _honeys = new List<HoneyCEV>();


	public HoneyAnimationController() {
	}

	public void RegisterCell(HoneyCEV cell) {
		_honeys.Add(cell);
	}

	public void RemoveCell(HoneyCEV cell) {
		_honeys.Remove(cell);
	}

	public void AnimateHoneyCells() {
	}
}
