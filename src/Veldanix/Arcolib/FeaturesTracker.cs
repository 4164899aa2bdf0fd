using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Finds the appended features models in the frames of its input. It keeps its input,
	/// calibration, options and models alive, since native code holds their handles; the native
	/// tracker is freed only by the finalizer.
	/// </summary>
	public class FeaturesTracker
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr FeaturesTrackerCreateReference (IntPtr calibration, IntPtr options);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesTrackerDisposeReference (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesTrackerAppendTrainingData (IntPtr ptr, IntPtr model);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesTrackerReset (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool FeaturesTrackerHasEnoughFeatures (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesTrackerTrack (IntPtr ptr, IntPtr pixels, int width, int height, int bytesPerPixel, ref FeaturesSymbolFrame frame);

		#endregion

		internal IntPtr _nativeTrackerPtr = IntPtr.Zero;

		private readonly InputSource _input;
		private readonly DeviceCalibration _calibration;
		private readonly TrackerOptions _options;
		private readonly List<FeaturesModel> _models = new List<FeaturesModel> ();


		public FeaturesTracker (InputSource input, DeviceCalibration calibration, TrackerOptions options)
		{
			_input = input;
			_calibration = calibration;
			_options = options;
			_nativeTrackerPtr = FeaturesTrackerCreateReference (calibration._nativeDeviceCalibrationPtr, options._nativeTrackerOptionsPtr);
		}


		~FeaturesTracker ()
		{
			FeaturesTrackerDisposeReference (_nativeTrackerPtr);
		}


		/// <summary>
		/// True while the tracker has its native object.
		/// </summary>
		public static implicit operator bool (FeaturesTracker tracker)
		{
			return tracker != null && tracker._nativeTrackerPtr != IntPtr.Zero;
		}


		public InputSource input {
			get { return _input; }
		}


		/// <summary>
		/// Whether the last tracked frame had the key points that a usable model needs.
		/// </summary>
		public bool hasEnoughFeatures {
			get { return FeaturesTrackerHasEnoughFeatures (_nativeTrackerPtr); }
		}


		/// <summary>
		/// Appends a model; the symbols found for it carry its index in append order as id.
		/// </summary>
		public void AppendTrainingData (FeaturesModel model)
		{
			_models.Add (model);
			FeaturesTrackerAppendTrainingData (_nativeTrackerPtr, model._nativeDataModelPtr);
		}


		/// <summary>
		/// Drops every appended model.
		/// </summary>
		public void Reset ()
		{
			FeaturesTrackerReset (_nativeTrackerPtr);
			_models.Clear ();
		}


		/// <summary>
		/// Grabs the input's current frame and finds the enabled models in it.
		/// </summary>
		public FeaturesSymbolFrame Track ()
		{
			_input.GrabFrame ();
			FeaturesSymbolFrame frame = new FeaturesSymbolFrame ();
			FeaturesTrackerTrack (_nativeTrackerPtr, _input.pixelsData, _input.width, _input.height, _input.bytesPerPixel, ref frame);
			return frame;
		}
	}
}
