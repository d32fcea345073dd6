/*
 * Shrinks a box to a sprite's aspect; e.g. box (100,100) and sprite (200,50) give (100,25).
 */
using UnityEngine;

public class ImageSquareFitter {
    public Vector2 GetFitSize(Vector2 square, Vector2 spriteSize) {
        float x, y;
        if (spriteSize.x > spriteSize.y) {
            x = square.x;
            y = square.y * (spriteSize.y / spriteSize.x);
        } else {
            y = square.y;
            x = square.x * (spriteSize.x / spriteSize.y);
        }

        return new Vector2(x, y);
    }
}
