using System;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Base of the models that trackers learn. Subclasses keep their native handle here.
	/// </summary>
	public abstract class DataModel
	{
		internal IntPtr _nativeDataModelPtr = IntPtr.Zero;
	}
}
