namespace Veldanix.Arcolib
{
	/// <summary>
	/// Marshaled as an int; the values are shared with native code.
	/// </summary>
	public enum TrackingState
	{
		NotTracked,
		Tracked
	}
}
