namespace UnityEngine.UI.Extensions
{
	/// <summary>
	/// Gradient Direction
	/// </summary>
	public enum GradientDir
	{
		/// <summary>
		/// Vertical Gradient
		/// </summary>
		Vertical,
		/// <summary>
		/// Horizontal Gradient
		/// </summary>
		Horizontal,
		/// <summary>
		/// Diagonal Gradient going from Upper Left down
		/// </summary>
		DiagonalLeftToRight,
		/// <summary>
		/// Diagonal Gradient going from Lower Left Up
		/// </summary>
		DiagonalRightToLeft
	}

	/// <summary>
	/// The algorithm used to generate the Gradient
	/// </summary>
	public enum GradientMode
	{
		/// <summary>
		/// The Gradient is strectched along the entire Graphic area
		/// </summary>
		Global,

		/// <summary>
		/// The Gradient is Stretched along the bounds of every letter
		/// </summary>
		Local
	};
}
