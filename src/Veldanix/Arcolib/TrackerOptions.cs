using System;
using System.Runtime.InteropServices;


namespace Veldanix.Arcolib
{
	/// <summary>
	/// Wraps native tracker settings. The native object is freed only by the finalizer, since there
	/// is no Dispose.
	/// </summary>
	public class TrackerOptions
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr TrackerOptionsCreateReference (int maxSymbolsPerFrame, int motionTolerance);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void TrackerOptionsDisposeReference (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void TrackerOptionsSetMaxSymbolsPerFrame (IntPtr ptr, int maxSymbolsPerFrame);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TrackerOptionsGetMaxSymbolsPerFrame (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void TrackerOptionsSetMotionTolerance (IntPtr ptr, int motionTolerance);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int TrackerOptionsGetMotionTolerance (IntPtr ptr);

		#endregion

		internal IntPtr _nativeTrackerOptionsPtr = IntPtr.Zero;

		/// <summary>
		/// The constructor defaults motionTolerance to 200, while Default below uses 300.
		/// </summary>
		public TrackerOptions (int maxSymbolsPerFrame, int motionTolerance = 200)
		{
			_nativeTrackerOptionsPtr = TrackerOptionsCreateReference (maxSymbolsPerFrame, motionTolerance);
		}


		/// <summary>
		/// Runs on the finalizer thread when the object is collected.
		/// </summary>
		~TrackerOptions ()
		{
			try {
				TrackerOptionsDisposeReference (_nativeTrackerOptionsPtr);
			} catch {
				throw new Exception ("TrackerOptions destructor has failed.");
			}
		}

		/// <summary>
		/// Default tracker options.
		/// </summary>
		public static TrackerOptions Default {
			get {
				// Every read builds a new instance with 1 symbol per frame and a tolerance of 300.
				// Changing one instance does not affect later reads of Default.
				return new TrackerOptions (1, 300);
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of symbols per single frame.
		/// </summary>
		/// <value>Max number of symbols per frame.</value>
		public int maxSymbolsPerFrame {
			// Values go straight to native code with no range check here.
			set { TrackerOptionsSetMaxSymbolsPerFrame (_nativeTrackerOptionsPtr, value); }
			get { return TrackerOptionsGetMaxSymbolsPerFrame (_nativeTrackerOptionsPtr); }
		}

		/// <summary>
		/// Gets or sets the motion tolerance in pixels. Symbols whose location changes in more pixels will be treated as not tracked.
		/// </summary>
		/// <value>Motion tolerance in pixels.</value>
		public int motionTolerance {
			// Values go straight to native code with no range check here.
			set { TrackerOptionsSetMotionTolerance (_nativeTrackerOptionsPtr, value); }
			get { return TrackerOptionsGetMotionTolerance (_nativeTrackerOptionsPtr); }
		}
	}
}
