/*
 * Defines the members each frame source implements. It also supplies an unmanaged pixel buffer
 * that subclasses size through AllocateDataPtrIfNeeded and callers read through pixelsData.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Veldanix.Arcolib
{
	public abstract class InputSource
	{
		internal IntPtr _nativeInputSourcePtr = IntPtr.Zero;

		protected IntPtr _dataPtr = IntPtr.Zero;
		protected int _allocatedBytesCount;


		public InputSource ()
		{
			_allocatedBytesCount = 0;
			_dataPtr = IntPtr.Zero;
		}

		/// <summary>
		/// Stays IntPtr.Zero until a subclass first allocates.
		/// </summary>
		public IntPtr pixelsData {
			get { return _dataPtr; }
		}


		/// <summary>
		/// Reallocates only when no buffer exists or the requested size differs. For example, a
		/// 640×480 frame at 4 bytes per pixel needs 1228800 bytes, and later frames of that size
		/// reuse the same block. A resize frees the old block first, so any pointer read earlier
		/// from pixelsData becomes invalid.
		/// </summary>
		protected void AllocateDataPtrIfNeeded (int bytesCount)
		{
			if (_dataPtr == IntPtr.Zero || _allocatedBytesCount != bytesCount) {
				if (_dataPtr != IntPtr.Zero) {
					Marshal.FreeHGlobal (_dataPtr);
				}
				_dataPtr = Marshal.AllocHGlobal (bytesCount);
				_allocatedBytesCount = bytesCount;
			}
		}


		public abstract void GrabFrame ();

		public abstract Texture texture { get; }

		public abstract int rotation { get; }

		public abstract bool verticallyMirrored { get; }

		public abstract bool isReady { get; }

		public abstract int width { get; }

		public abstract int height { get; }

		public abstract int bytesPerPixel { get; }

		public abstract void Open ();

		public abstract void Close ();
	}
}
