using System.Runtime.InteropServices;
using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Camera input: each grabbed frame is the camera's pixels, 4 bytes a pixel.
	/// </summary>
	public class WebCamInputSource : InputSource
	{
		private readonly WebCamTexture _webCamTexture;
		private Color32[] _colors;
		private byte[] _frameData;


		public WebCamInputSource (WebCamTexture webCamTexture)
		{
			_webCamTexture = webCamTexture;
		}


		public override void GrabFrame ()
		{
			int pixelCount = width * height;
			if (_colors == null || _colors.Length != pixelCount) {
				_colors = new Color32[pixelCount];
				_frameData = new byte[pixelCount * bytesPerPixel];
			}
			ImageUtils.WebCamTextureToData (_webCamTexture, _frameData, verticallyMirrored ? ImageFlipMode.Vertical : ImageFlipMode.None, _colors);
			AllocateDataPtrIfNeeded (_frameData.Length);
			Marshal.Copy (_frameData, 0, _dataPtr, _frameData.Length);
		}

		public override Texture texture {
			get { return _webCamTexture; }
		}

		public override int rotation {
			get { return _webCamTexture.videoRotationAngle; }
		}

		public override bool verticallyMirrored {
			get { return _webCamTexture.videoVerticallyMirrored; }
		}

		public override bool isReady {
			get { return _webCamTexture.isPlaying; }
		}

		public override int width {
			get { return _webCamTexture.width; }
		}

		public override int height {
			get { return _webCamTexture.height; }
		}

		public override int bytesPerPixel {
			get { return 4; }
		}

		public override void Open ()
		{
			_webCamTexture.Play ();
		}

		public override void Close ()
		{
			_webCamTexture.Stop ();
		}
	}
}
