/*
 * Wraps a native calibration object held through a pointer. The constructor creates it from an
 * image size and optional aperture dimensions, and Calibrate feeds it new values. Each property
 * reads a derived figure back from it. The handle is released only in the finalizer, so the native
 * object lives until garbage collection reclaims the wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldanix.Arcolib
{
	public class DeviceCalibration
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DeviceCalibrationCreateReference (int width, int height, float apertureWidth, float apertureHeight);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DeviceCalibrationDisposeReference (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DeviceCalibrationCalibrate (IntPtr ptr, int width, int height, float apertureWidth, float apertureHeight);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern float DeviceCalibrationGetHorizontalFieldOfView (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern float DeviceCalibrationGetVerticalFieldOfView (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern float DeviceCalibrationGetFocalLength (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern float DeviceCalibrationGetAspectRatio (IntPtr ptr);
		
		#endregion

		/// <summary>
		/// Internal, so code elsewhere in the assembly can hand this native handle to its own
		/// native calls.
		/// </summary>
		internal IntPtr _nativeDeviceCalibrationPtr = IntPtr.Zero;


		/// <summary>
		/// The aperture values default to 0 when only the pixel size is given, and they reach the
		/// native constructor unchanged.
		/// </summary>
		public DeviceCalibration (int width, int height, float apertureWidth = 0, float apertureHeight = 0)
		{
			_nativeDeviceCalibrationPtr = DeviceCalibrationCreateReference (width, height, apertureWidth, apertureHeight);
		}


		/// <summary>
		/// Runs on the garbage collector's finalizer thread, at a time the program does not choose.
		/// </summary>
		~DeviceCalibration ()
		{
			DeviceCalibrationDisposeReference (_nativeDeviceCalibrationPtr);
		}


		/// <summary>
		/// Updates the existing native object in place, so the handle field is never reassigned.
		/// </summary>
		public void Calibrate (int width, int height, float apertureWidth, float apertureHeight)
		{
			DeviceCalibrationCalibrate (_nativeDeviceCalibrationPtr, width, height, apertureWidth, apertureHeight);
		}


		/// <summary>
		/// Each getter calls into native code on every read and caches nothing here, so it reflects
		/// the latest Calibrate call.
		/// </summary>
		public float horizontalFieldOfView {
			get { return DeviceCalibrationGetHorizontalFieldOfView (_nativeDeviceCalibrationPtr); }
		}


		public float verticalFieldOfView {
			get { return DeviceCalibrationGetVerticalFieldOfView (_nativeDeviceCalibrationPtr); }
		}


		public float focalLength {
			get { return DeviceCalibrationGetFocalLength (_nativeDeviceCalibrationPtr); }
		}


		public float aspectRatio {
			get { return DeviceCalibrationGetAspectRatio (_nativeDeviceCalibrationPtr); }
		}
	}
}
