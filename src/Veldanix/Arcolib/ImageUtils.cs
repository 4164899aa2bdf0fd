using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

#if UNITY_IOS || UNITY_TVOS
using UnityEngine.iOS;
#endif

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Image utility class which provides image helper methods.
	/// </summary>
	public static class ImageUtils
	{
		#region API Methods

		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr LoadImageInBuffer (string filename, ref int width, ref int height, ref int bytesPerPixel, int flipMode);
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DisposeImageBuffer (IntPtr ptr);
		[DllImport ("arco", EntryPoint = "FlipImageV", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipImageV (IntPtr ptr, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "FlipImageV", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipPixelsBytesV (byte[] pixels, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "FlipImageH", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipImageH (IntPtr ptr, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "FlipImageH", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipPixelsBytesH (byte[] pixels, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "FlipImageVandH", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipImageVandH (IntPtr ptr, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "FlipImageVandH", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FlipPixelsBytesVH (byte[] pixels, int width, int height, int bytesPerPixel);
		[DllImport ("arco", EntryPoint = "PixelateImage", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PixelateImageInternal (IntPtr data, int width, int height, int bytesPerPixel, int pixelationLevel);
		[DllImport ("arco", EntryPoint = "DetectFocusLevel", CallingConvention = CallingConvention.Cdecl)]
		private static extern float DetectFocusLevelInternal (IntPtr data, int width, int height, int bytesPerPixel);

		#endregion

		/// <summary>
		/// Loads an image from the specified path to a Texture2D with flipping if necessary.
		/// </summary>
		/// <returns>The image in Texture2D format. Returns <c>null</c> if the file does not exist.</returns>
		/// <param name="imageFile">Path of the image.</param>
		/// <param name="flipMode">How the image is flipped.</param>
		public static Texture2D LoadImage (string imageFile, ImageFlipMode flipMode = ImageFlipMode.None)
		{
			Texture2D texture = null;
			int width = 0;
			int height = 0;
			int bytesPerPixel = 0;
			if (File.Exists (imageFile)) {
				IntPtr imageDataPtr = IntPtr.Zero;
				try {
					imageDataPtr = LoadImageInBuffer (imageFile, ref width, ref height, ref bytesPerPixel, (int)flipMode);
					texture = new Texture2D (width, height, (TextureFormat)bytesPerPixel, false);
					texture.LoadRawTextureData (imageDataPtr, width * height * bytesPerPixel);
					texture.mipMapBias = -0.3f;
					texture.Apply (false);
				} catch {
					throw new InvalidOperationException ("LoadImage has failed!");
				} finally {
					if (imageDataPtr != IntPtr.Zero) {
						DisposeImageBuffer (imageDataPtr);
					}
				}
			}
			return texture;
		}


		public static void WebCamTextureToData (WebCamTexture wcamTexture, byte[] data, ImageFlipMode mode, Color32[] colors = null)
		{
			if (wcamTexture != null && data != null) {
				GCHandle pixelsHandle = default(GCHandle);
				try {
					if (colors == null) {
						Color32[] sourceColorArray = wcamTexture.GetPixels32 ();
						pixelsHandle = GCHandle.Alloc (sourceColorArray, GCHandleType.Pinned);
					} else {
						wcamTexture.GetPixels32(colors);
						pixelsHandle = GCHandle.Alloc (colors, GCHandleType.Pinned);
					}

					int width = wcamTexture.width;
					int height = wcamTexture.height;
					FlipImagePixels (pixelsHandle.AddrOfPinnedObject (), width, height, 4, mode);
					Marshal.Copy (pixelsHandle.AddrOfPinnedObject (), data, 0, width * height * 4);
				} catch {
					throw new InvalidOperationException ("WebCamTextureToData has failed!");
				} finally {
					if (pixelsHandle != default(GCHandle)) {
						pixelsHandle.Free ();
					}
				}
			}  else {
				throw new ArgumentNullException ("Arguments cant not be null!");
			}
		}


		public static void FlipImagePixels (byte[] pixels, int width, int height, int bytesPerPixel, ImageFlipMode mode)
		{
			try {
				if (pixels != null) {
					switch (mode) { 
					case ImageFlipMode.Vertical: 
						FlipPixelsBytesV (pixels, width, height, bytesPerPixel);
						break;
					case ImageFlipMode.Horizontal:
						FlipPixelsBytesH (pixels, width, height, bytesPerPixel);
						break;
					case ImageFlipMode.Both:
						FlipPixelsBytesVH (pixels, width, height, bytesPerPixel);
						break;
					}
				}
			} catch {
				throw new InvalidOperationException ("FlipImagePixels has failed!");
			}
		}


		public static void FlipImagePixels (IntPtr pixels, int width, int height, int bytesPerPixel, ImageFlipMode mode)
		{
			try {
				if (pixels != IntPtr.Zero) {
					switch (mode) {
					case ImageFlipMode.Vertical: 
						FlipImageV (pixels, width, height, bytesPerPixel);
						break;
					case ImageFlipMode.Horizontal:
						FlipImageH (pixels, width, height, bytesPerPixel);
						break;
					case ImageFlipMode.Both:
						FlipImageVandH (pixels, width, height, bytesPerPixel);
						break;
					}
				}
			} catch {
				throw new InvalidOperationException ("FlipImageBuffer has failed!");
			}
		}

		
		public static void PixelateImage (IntPtr data, int width, int height, int bytesPerPixel, int pixelationLevel)
		{
			try {
				PixelateImageInternal (data, width, height, bytesPerPixel, pixelationLevel);
			} catch {
				throw new InvalidOperationException ("PixelateImage has failed!");
			}
		}


		public static float DetectFocusLevel (IntPtr data, int width, int height, int bytesPerPixel)
		{
			float result = 0;
			try {
				result = DetectFocusLevelInternal (data, width, height, bytesPerPixel);
			} catch {
				throw new InvalidOperationException ("DetectFocusLevel has failed!");
			}
			return result;
		}
	}
}
