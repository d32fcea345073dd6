/*
 * Notified when treasure is released, with a list of int delays.
 */
using System.Collections.Generic;

public interface ITreasureListener {
    void OnTreasureRelease(List<int> delays);
}
