namespace Veldanix.Arcolib
{
	/// <summary>
	/// How an image is flipped. Passed to native code as an int.
	/// </summary>
	public enum ImageFlipMode
	{
		None,
		Vertical,
		Horizontal,
		Both
	}
}
