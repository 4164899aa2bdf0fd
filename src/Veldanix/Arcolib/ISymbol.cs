using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// A symbol that a tracker finds in a frame.
	/// </summary>
	public interface ISymbol
	{
		TrackingState trackingState { get; }

		Matrix4x4 transformMatrix { get; }
	}
}
