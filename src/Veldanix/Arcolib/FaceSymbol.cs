/*
 * Mirrors one face result in the native layout. Its identity, tracking state and transform are
 * read-only here and filled by marshaling, and Clone copies an instance through a native routine.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

namespace Veldanix.Arcolib
{
	[StructLayout (LayoutKind.Sequential)]
	public struct FaceSymbol : ISymbol
	{
		[DllImportAttribute ("arco", CallingConvention = CallingConvention.Cdecl)]
		static extern void FaceSymbolCopyTo (ref FaceSymbol src, ref FaceSymbol dst);
		
		public FaceSymbol Clone ()
		{
			FaceSymbol clone = new FaceSymbol ();
			// Passing ref this gives the native routine this very instance as its source.
			FaceSymbolCopyTo (ref this, ref clone);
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

		private Matrix4x4 _transformMatrix;

		public Matrix4x4 transformMatrix {
			get { return _transformMatrix; }
		}
	}
}
