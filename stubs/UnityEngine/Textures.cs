// Stand-in for the Unity engine's textures. Pixel data stays in memory, rows in the order they
// are given; WebCamTexture is the camera device, whose frames the program hands in with ShowFrame.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }

		public virtual int height { get; protected set; }

		public float mipMapBias { get; set; }
	}

	public class Texture2D : Texture
	{
		byte[] data;

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			data = new byte[width * height * (int)textureFormat];
		}

		public TextureFormat format { get; }

		public void LoadRawTextureData (IntPtr data, int size)
		{
			this.data = new byte[size];
			Marshal.Copy (data, this.data, 0, size);
		}

		public void LoadRawTextureData (byte[] data) => this.data = (byte[])data.Clone ();

		public byte[] GetRawTextureData () => (byte[])data.Clone ();

		public void Apply (bool updateMipmaps)
		{
		}
	}

	public class WebCamTexture : Texture
	{
		Color32[] pixels;

		public WebCamTexture (int requestedWidth, int requestedHeight)
		{
			width = requestedWidth;
			height = requestedHeight;
			pixels = new Color32[width * height];
		}

		public bool isPlaying { get; private set; }

		public int videoRotationAngle => 0;

		public bool videoVerticallyMirrored => false;

		public void Play () => isPlaying = true;

		public void Stop () => isPlaying = false;

		/// <summary>
		/// The device side: the camera shows this frame until the next one.
		/// </summary>
		public void ShowFrame (Color32[] frame, int frameWidth, int frameHeight)
		{
			if (frame.Length != frameWidth * frameHeight) throw new ArgumentException ("The frame size does not match its pixels.");
			(pixels, width, height) = ((Color32[])frame.Clone (), frameWidth, frameHeight);
		}

		public Color32[] GetPixels32 () => (Color32[])pixels.Clone ();

		public Color32[] GetPixels32 (Color32[] colors)
		{
			Array.Copy (pixels, colors, pixels.Length);
			return colors;
		}
	}
}
