/*
 * Holds one frame of feature-tracking results in the native layout, with ten inline symbol slots
 * of which the first symbolCount are valid. The indexer checks each access, and the enumerator
 * yields through that indexer. Clone duplicates the frame in native code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

namespace Veldanix.Arcolib
{
	[StructLayout (LayoutKind.Sequential)]
	public struct FeaturesSymbolFrame : ISymbolFrame<FeaturesSymbol>, IEnumerable<FeaturesSymbol>, IEnumerable
	{
		[DllImportAttribute ("arco", CallingConvention = CallingConvention.Cdecl)]
		static extern void FeaturesSymbolFrameCopyTo (ref FeaturesSymbolFrame src, ref FeaturesSymbolFrame dst);

		public int frameNumber;
		public long timestamp;
		public int symbolCount;

		/// <summary>
		/// Ten slots always exist in the marshaled layout, and entries at or past symbolCount are
		/// not exposed by the indexer.
		/// </summary>
		[MarshalAsAttribute (UnmanagedType.ByValArray, SizeConst = 10, ArraySubType = UnmanagedType.Struct)]
		private FeaturesSymbol[] symbols;


		public FeaturesSymbol this [int index] {
			get {
				// Only the upper bound is tested, so a negative index reaches the array, which
				// throws its own IndexOutOfRangeException.
				if (index < symbolCount)
					return symbols [index];
				else
					throw new IndexOutOfRangeException ("Index must never be greater or equal than symbolCount");
			}
		}


		public IEnumerator<FeaturesSymbol> GetEnumerator ()
		{
			// Being an iterator in a struct, it enumerates a copy of the frame captured when
			// enumeration starts.
			for (int i = 0; i < symbolCount; i++) {
				yield return this[i];
			}
		}


		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}


		public FeaturesSymbolFrame Clone ()
		{
			FeaturesSymbolFrame clone = new FeaturesSymbolFrame ();
			FeaturesSymbolFrameCopyTo (ref this, ref clone);
			return clone;
		}
	}
}
