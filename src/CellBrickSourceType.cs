/*
 * Integer codes naming where a cell's brick comes from.
 */
using UnityEngine;

public sealed class CellBrickSourceType
{
	public const int NONE = 0;
	public const int DIAGONAL_FALL = 1;
	public const int VERTICAL_FALL = 2;
	public const int GENERATOR = 3;
}
