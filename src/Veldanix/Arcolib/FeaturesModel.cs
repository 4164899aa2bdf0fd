using System;
using System.Runtime.InteropServices;
using System.IO;

using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Managed handle to a native features model. The handle is created in the constructor and
	/// released only by the finalizer, so the native object lives until garbage collection.
	/// </summary>
	public class FeaturesModel : DataModel
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr FeaturesModelCreateReference ();
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesModelDisposeReference (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesModelCreate (IntPtr ptr, string image); 
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesModelCreate2 (IntPtr ptr, byte[] imageData, int width, int height, int bpp, ref Rect roi);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesModelSetEnabled (IntPtr ptr, bool enabled);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool FeaturesModelGetEnabled (IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool FeaturesModelSave (IntPtr ptr, string filename); 
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool FeaturesModelLoad (IntPtr ptr, string filename);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool FeaturesModelRead (IntPtr ptr, byte[] data); 
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern float FeaturesModelGetQualityLevel(IntPtr ptr);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FeaturesModelPlotKeyPoints (IntPtr ptr, byte[] data, int width, int height, int bytesPerPixel);
		
		#endregion

		public FeaturesModel ()
		{
			// Stored in the field inherited from DataModel. Every member passes this handle to the
			// native library.
			_nativeDataModelPtr = FeaturesModelCreateReference ();
		}


		/// <summary>
		/// There is no Dispose, so the native reference is freed only when the garbage collector
		/// finalizes this object.
		/// </summary>
		~FeaturesModel ()
		{
			FeaturesModelDisposeReference (_nativeDataModelPtr);
		}


		/// <summary>
		/// Gets the quality level of the tracker data.
		/// </summary>
		public float qualityLevel {
			get { return FeaturesModelGetQualityLevel (_nativeDataModelPtr); }
		}


		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Veldanix.Arcolib.FeaturesModel"/> is enabled.
		/// </summary>
		public bool enabled {
			set { FeaturesModelSetEnabled (_nativeDataModelPtr, value); }
			get { return FeaturesModelGetEnabled (_nativeDataModelPtr); }
		}


		/// <summary>
		/// Save the model data to a file.
		/// </summary>
		/// <returns><c>true</c>, if the data is saved, <c>false</c> otherwise.</returns>
		public bool Save (string filename)
		{
			bool result = false;
			try {
				result = FeaturesModelSave (_nativeDataModelPtr, filename);
			} catch {
				// Any exception from the native call surfaces as an ArgumentException with this
				// message.
				throw new ArgumentException (@"Native FeaturesModel.save unhandled exception.");
			}
			return result;
		}


		/// <summary>
		/// Reads the model data from data.
		/// </summary>
		/// <returns><c>true</c>, if the data was read, <c>false</c> otherwise.</returns>
		/// <param name="data">Data.</param>
		public bool Read (TextAsset data)
		{
			bool result = false;
			try {
				// A null asset returns false without calling native code.
				if (data != null) {
					result = FeaturesModelRead (_nativeDataModelPtr, data.bytes);
				}
			} catch {
				throw new ArgumentException (@"Native FeaturesModel.read unhandled exception.");
			}
			return result;
		}


		/// <summary>
		/// Load the model data from a file.
		/// </summary>
		/// <returns><c>true</c>, if the data is loaded, <c>false</c> otherwise.</returns>
		public bool Load (string filename)
		{
			bool result = false;
			try {
				// A missing file returns false rather than throwing.
				if (File.Exists (filename)) {
					result = FeaturesModelLoad (_nativeDataModelPtr, filename);
				}
			} catch {
				throw new InvalidOperationException ("FeaturesModel.Load has failed.");
			}
			return result;
		}


		/// <summary>
		/// Create the model data from the image located in 'imageFilePath'.
		/// </summary>
		/// <param name="imageFilePath"> The path of the image.</param>
		public void Create (string imageFilePath)
		{
			try {
				// A missing file is ignored: native code is not called and no exception is raised.
				if (File.Exists (imageFilePath)) {
					FeaturesModelCreate (_nativeDataModelPtr, imageFilePath);
				}
			} catch {
				throw new InvalidOperationException ("FeaturesModel.Create has failed.");
			}
		}


		/// <summary>
		/// Create the model data from the given input image.
		/// Note that the input image's format have to be either RGBA32 or RGB24.
		/// </summary>
		/// <param name="image">Image.</param>
		public void Create (Texture2D image, Rect regionOfInterest = default(Rect))
		{
			try {
				if ((image.format == TextureFormat.RGBA32) || (image.format == TextureFormat.RGB24)) {
					// The cast depends on Unity's enum values matching the byte width: RGB24 is 3
					// and RGBA32 is 4. The format check above must stay in front of this line.
					int bytesPerPixel = (int)image.format;
					FeaturesModelCreate2 (_nativeDataModelPtr, image.GetRawTextureData (),
						image.width, image.height, bytesPerPixel, ref regionOfInterest);
				} else {
					// This reaches the catch below and is reported with the format message. A null
					// image also ends up there with the same message.
					throw new Exception ();
				}
			} catch {
				throw new InvalidOperationException ("Only TextureFormat.RGBA32 and TextureFormat.RGB24 formats are supported.");
			}
		}


		/// <summary>
		/// Plots key points be found in the image on it.
		/// </summary>
		/// <param name="image">Image.</param>
		public void PlotKeyPoints (Texture2D image)
		{
			try {
				// A null or destroyed texture is skipped. Other formats are ignored without error.
				if (image) {
					if ((image.format == TextureFormat.RGBA32) || (image.format == TextureFormat.RGB24)) {
						// Native code draws the key points into this managed copy, not into the
						// texture itself.
						byte[] imageDataCache = image.GetRawTextureData ();
						FeaturesModelPlotKeyPoints (_nativeDataModelPtr, imageDataCache,
							image.width, image.height, (int)image.format);
						// Loading the copy back and calling Apply is what makes the drawn points
						// visible on the GPU texture.
						image.LoadRawTextureData (imageDataCache);
						image.Apply (false);
					}
				}
			} catch {
				throw new InvalidOperationException ("PlotKeyPoints has failed!");
			}
		}
	}
}
