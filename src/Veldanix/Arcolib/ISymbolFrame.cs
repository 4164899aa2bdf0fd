namespace Veldanix.Arcolib
{
	/// <summary>
	/// The symbols that a tracker finds in one frame.
	/// </summary>
	public interface ISymbolFrame<T> where T : ISymbol
	{
	}
}
