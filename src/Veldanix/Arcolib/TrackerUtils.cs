/*
 * Exposes the native library's 32-bit string hash, with GetHashCode passing the string straight
 * through and returning the result.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldanix.Arcolib
{
	public static class TrackerUtils
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 TrackerUtilsGetHashCode (string data);
	
		#endregion



		public static UInt32 GetHashCode (string data)
		{
			return TrackerUtilsGetHashCode (data);
		}
	}
}
