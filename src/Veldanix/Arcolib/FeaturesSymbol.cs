/*
 * Mirrors one feature-tracking result in the native layout, including four inline corner points.
 * Clone copies an instance through a native routine.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

namespace Veldanix.Arcolib
{
	[StructLayout (LayoutKind.Sequential)]
	public struct FeaturesSymbol : ISymbol
	{
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		static extern void FeaturesSymbolCopyTo (ref FeaturesSymbol src, ref FeaturesSymbol dst);

		public FeaturesSymbol Clone ()
		{
			FeaturesSymbol clone = new FeaturesSymbol ();
			// Passing ref this hands the native routine this instance itself as the source.
			FeaturesSymbolCopyTo (ref this, ref clone);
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
		/// Always marshaled as exactly four Vector2 values stored inline in the struct.
		/// </summary>
		[MarshalAsAttribute (UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Struct)]
		public Vector2[] corners;

		private Matrix4x4 _transformMatrix;

		public Matrix4x4 transformMatrix {
			get { return _transformMatrix; }
		}
	}
}
