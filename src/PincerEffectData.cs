/*
 * Holds the start point of a pincer effect and its target cells, each paired with a delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class PincerEffectData {
	public Vector2 startPosition;
	public List<CellData> targets = new List<CellData>();
	public List<float> delays = new List<float>();
	public PincerEffectData(float startPositionX, float startPositionY) {
		this.startPosition = new Vector2(startPositionX, startPositionY);
	}

	/// <summary>
	/// The first target gets 1. A target differing from the previous one gets 0.618, and a repeated
	/// target gets 1 whatever chainStack is.
	/// </summary>
	public void AddTarget(CellData targetChain, int chainStack) {
		this.targets.Add(targetChain);
		float delay = 1f;
		if (this.targets.Count >= 2) {
			if (this.targets[this.targets.Count - 2] != this.targets[this.targets.Count - 1]) {
				delay = 0.618f;
			} else {
				switch (chainStack) {
				case 1:
					delay = 1f;
					break;
				case 2:
					delay = 1f;
					break;
				}
			}
		}
		this.delays.Add(delay);
	}
}
