/*
 * Reuses MobileBombExplosionWindow unchanged under a gameroom-specific type.
 */
using UnityEngine;

public class GameroomBombExplosionWindow : MobileBombExplosionWindow
{

}
