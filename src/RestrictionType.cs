/*
 * Numbers restriction kinds 0 to 5 and maps each to a display name.
 */
using UnityEngine;

public class RestrictionType
{
	public const int DEADLOCK = 5;
	public const int POINTS = 4;
	public const int TIME = 3;
	public const int TURN = 2;
	public const int BOMB = 1;
	public const int LOCUST = 0;

	public RestrictionType()
	{
	}
	
	/// <summary>
	/// -1 maps to "_none_" and any unlisted value maps to "unknown".
	/// </summary>
	public static string ResrictionName(int type)
	{
		switch(type)
		{
			case -1:
				return "_none_";

			case TIME:
				return "TIME";

			case TURN:
				return "TURN";

			case BOMB:
				return "BOMB";

			case DEADLOCK:
				return "DEADLOCK";

			case LOCUST :
				return "LOCUST" ;

			case POINTS :
				return "POINTS" ;
		}
		return "unknown";
	}
}
