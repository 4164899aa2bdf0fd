/*
 * Mirrors one barcode result field for field in the native "arco" layout, so the marshaler can
 * fill it by value. Clone has a native routine copy one instance into a fresh one.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

namespace Veldanix.Arcolib
{
	[StructLayout (LayoutKind.Sequential)]
	public struct BarcodeSymbol : ISymbol
	{
		[DllImportAttribute ("arco", CallingConvention = CallingConvention.Cdecl)]
		static extern void BarcodeSymbolCopyTo (ref BarcodeSymbol src, ref BarcodeSymbol dst);
		
		public BarcodeSymbol Clone ()
		{
			BarcodeSymbol clone = new BarcodeSymbol ();
			// Passing ref this gives the native copy routine this instance itself as the source,
			// not a copy of it.
			BarcodeSymbolCopyTo (ref this, ref clone);
			return clone;
		}


		private UInt32 _id;

		public UInt32 id {
			get { return _id; }
		}


		private TrackingState _trackingState;

		public TrackingState trackingState {
			get { return _trackingState; }
		}

		public Vector2 center;

		/// <summary>
		/// Marshaled inline as exactly four Vector2 values, not as a pointer to an array.
		/// </summary>
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Struct)]
		public Vector2[] corners;

		private Matrix4x4 _transformMatrix;

		public Matrix4x4 transformMatrix {
			get { return _transformMatrix; }
		}

		/// <summary>
		/// Marshaled as a fixed inline buffer of 1024 characters, terminator included, so longer
		/// text cannot fit the native layout.
		/// </summary>
		[MarshalAs (UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string data;
	}
}
