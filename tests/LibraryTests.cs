/*
 * Checks the library's image, calibration, options, hashing, model, symbol and pose helpers
 * against the bundled target.png and small hand-built buffers. Each test builds its own inputs;
 * only TargetFile is shared, and TrackingTests reads it too. Pointer overloads are fed arrays
 * pinned with GCHandle, so the address stays fixed during the native call, and the handle is freed
 * once the call returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Veldanix.Arcolib;
using Xunit;

public class LibraryTests
{
	/// <summary>
	/// Resolved next to the test binaries, so the image must be copied to the output folder.
	/// </summary>
	internal static readonly string TargetFile = Path.Combine (AppContext.BaseDirectory, "target.png");

	/// <summary>
	/// Builds a texture of uniform grey 128. Its byte count is width × height × the format's enum
	/// value, the bytes per pixel the texture itself allocates (Alpha8 1, RGB24 3, RGBA32 4); for
	/// 320×240 RGB24 that is 230400 bytes.
	/// </summary>
	internal static Texture2D Plain (int width, int height, TextureFormat format = TextureFormat.RGB24)
	{
		var texture = new Texture2D (width, height, format, false);
		texture.LoadRawTextureData (Enumerable.Repeat ((byte)128, width * height * (int)format).ToArray ());
		return texture;
	}

	[Fact]
	public void LoadImage_decodes_the_file_with_its_flip ()
	{
		Texture2D image = ImageUtils.LoadImage (TargetFile);
		Texture2D flipped = ImageUtils.LoadImage (TargetFile, ImageFlipMode.Vertical);

		Assert.Equal ((320, 240, TextureFormat.RGB24), (image.width, image.height, image.format));
		byte[] rows = image.GetRawTextureData (), flippedRows = flipped.GetRawTextureData ();
		// One row is 320 × 3 = 960 bytes. The first row of the plain load must equal row 239, the
		// last, of the flipped load, which starts at 239 × 960.
		Assert.Equal (rows.Take (320 * 3), flippedRows.Skip (239 * 320 * 3));
		// A file that cannot be read gives null rather than an exception.
		Assert.Null (ImageUtils.LoadImage ("missing.png"));
	}

	/// <summary>
	/// Pixels are two bytes wide and flip as a unit: horizontal swaps pixels within a row, keeping
	/// 1,2 together; Both turns the image a half turn.
	/// </summary>
	[Theory]
	[InlineData (ImageFlipMode.None, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 })]
	[InlineData (ImageFlipMode.Vertical, new byte[] { 5, 6, 7, 8, 1, 2, 3, 4 })]
	[InlineData (ImageFlipMode.Horizontal, new byte[] { 3, 4, 1, 2, 7, 8, 5, 6 })]
	[InlineData (ImageFlipMode.Both, new byte[] { 7, 8, 5, 6, 3, 4, 1, 2 })]
	public void Pixel_buffers_flip_as_the_mode_says (ImageFlipMode mode, byte[] expected)
	{
		// 2x2 pixels of two bytes: rows { 12 34 } and { 56 78 }.
		byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8 };
		ImageUtils.FlipImagePixels (pixels, 2, 2, 2, mode);
		Assert.Equal (expected, pixels);

		// The pointer overload must reorder the same bytes in place, exactly as the array overload
		// does.
		byte[] pinned = { 1, 2, 3, 4, 5, 6, 7, 8 };
		GCHandle handle = GCHandle.Alloc (pinned, GCHandleType.Pinned);
		ImageUtils.FlipImagePixels (handle.AddrOfPinnedObject (), 2, 2, 2, mode);
		handle.Free ();
		Assert.Equal (expected, pinned);
	}

	[Fact]
	public void Pixelate_averages_blocks_and_focus_falls_with_it ()
	{
		byte[] pixels = ImageUtils.LoadImage (TargetFile).GetRawTextureData ();
		GCHandle handle = GCHandle.Alloc (pixels, GCHandleType.Pinned);
		IntPtr data = handle.AddrOfPinnedObject ();
		// Focus is measured before and after pixelating the same buffer in place, so the two
		// values compare one image.
		float sharp = ImageUtils.DetectFocusLevel (data, 320, 240, 3);
		ImageUtils.PixelateImage (data, 320, 240, 3, 8);
		float pixelated = ImageUtils.DetectFocusLevel (data, 320, 240, 3);
		handle.Free ();

		Assert.True (pixelated < sharp, $"{pixelated} < {sharp}");
		// Offset 7 × 960 + 7 × 3 = 6741 is the pixel at column 7, row 7, the last of the first 8×8
		// block. After averaging it must equal pixel 0.
		Assert.Equal (pixels.Take (3), pixels.Skip (7 * 320 * 3 + 7 * 3).Take (3));
	}

	[Fact]
	public void Calibration_follows_the_frame_and_aperture ()
	{
		var calibration = new DeviceCalibration (640, 480);
		// With no focal length the angles match 2·atan(320/640) = 53.13° and 2·atan(240/640) =
		// 41.11°, and the aspect ratio is 640/480.
		Assert.Equal ((53.13f, 41.11f, 0f, 1.333f), (MathF.Round (calibration.horizontalFieldOfView, 2),
			MathF.Round (calibration.verticalFieldOfView, 2), calibration.focalLength, MathF.Round (calibration.aspectRatio, 3)));

		// A portrait frame: the aspect ratio becomes 480/640 = 0.75. The horizontal angle is
		// 2·atan(1.8/4.8) = 41.11°, half of 3.6 over 4.8.
		calibration.Calibrate (480, 640, 3.6f, 4.8f);
		Assert.Equal ((41.11f, 4.8f, 0.75f), (MathF.Round (calibration.horizontalFieldOfView, 2), calibration.focalLength, calibration.aspectRatio));
	}

	[Fact]
	public void Tracker_options_keep_their_values ()
	{
		var options = TrackerOptions.Default;
		Assert.Equal ((1, 300), (options.maxSymbolsPerFrame, options.motionTolerance));
		options.maxSymbolsPerFrame = 4;
		options.motionTolerance = 50;
		// Editing the options taken from Default must leave Default's tolerance at 300.
		Assert.Equal ((4, 50, 300), (options.maxSymbolsPerFrame, options.motionTolerance, TrackerOptions.Default.motionTolerance));
		Assert.Equal (200, new TrackerOptions (2).motionTolerance);
	}

	[Fact]
	public void Hash_is_FNV_1a_of_the_UTF8_bytes ()
	{
		// 0x811c9dc5 is the FNV-1a 32-bit offset basis, so an empty string hashes to the basis
		// itself.
		Assert.Equal ((0x811c9dc5u, 0xe40c292cu, 0xbf9cf968u), (TrackerUtils.GetHashCode (""), TrackerUtils.GetHashCode ("a"), TrackerUtils.GetHashCode ("foobar")));
		// Folding UTF-8 bytes with prime 16777619 shows the hash runs over multi-byte UTF-8, not
		// UTF-16 characters.
		uint expected = Encoding.UTF8.GetBytes ("兌換券").Aggregate (2166136261u, (hash, b) => (hash ^ b) * 16777619u);
		Assert.Equal (expected, TrackerUtils.GetHashCode ("兌換券"));
	}

	[Fact]
	public void Features_model_learns_saves_loads_and_reads ()
	{
		var model = new FeaturesModel ();
		model.Create (TargetFile);
		var part = new FeaturesModel ();
		// A model learnt from a 200×160 crop must score lower than one from the whole image, yet
		// still above 0.1.
		part.Create (ImageUtils.LoadImage (TargetFile), new Rect (60, 40, 200, 160));
		Assert.True (model.qualityLevel > part.qualityLevel && part.qualityLevel > 0.1f, $"{model.qualityLevel} > {part.qualityLevel} > 0.1");
		Assert.True (model.enabled);
		model.enabled = false;
		Assert.False (model.enabled);

		string file = Path.GetTempFileName ();
		// The same model goes through a file Save and Load and through Read of its bytes as a
		// TextAsset. All three must report one quality level.
		Assert.True (model.Save (file));
		var loaded = new FeaturesModel ();
		Assert.True (loaded.Load (file));
		var read = new FeaturesModel ();
		Assert.True (read.Read (new TextAsset (File.ReadAllBytes (file))));
		Assert.Equal ((model.qualityLevel, model.qualityLevel), (loaded.qualityLevel, read.qualityLevel));

		// A three-byte file, a missing file and a null asset each make loading return false
		// instead of throwing.
		File.WriteAllBytes (file, new byte[] { 1, 2, 3 });
		Assert.False (new FeaturesModel ().Load (file));
		Assert.False (new FeaturesModel ().Load ("missing.model"));
		Assert.False (new FeaturesModel ().Read (null));
		File.Delete (file);
	}

	[Fact]
	public void Features_model_rejects_what_it_cannot_learn ()
	{
		var model = new FeaturesModel ();
		// A missing image leaves quality at 0, a featureless grey frame stays below 0.1, and only
		// an Alpha8 or null texture throws.
		model.Create ("missing.png");
		Assert.Equal (0, model.qualityLevel);
		model.Create (Plain (320, 240));
		Assert.True (model.qualityLevel < 0.1f);
		Assert.Throws<InvalidOperationException> (() => model.Create (Plain (8, 8, TextureFormat.Alpha8)));
		Assert.Throws<InvalidOperationException> (() => model.Create ((Texture2D)null));
	}

	[Fact]
	public void Key_points_are_plotted_into_the_texture ()
	{
		var model = new FeaturesModel ();
		model.Create (TargetFile);
		Texture2D canvas = Plain (320, 240, TextureFormat.RGBA32);

		model.PlotKeyPoints (canvas);

		// The grey canvas has 128 in every channel, so any RGBA pixel with red 255 and green 0 was
		// drawn by the plot.
		Assert.Contains (canvas.GetRawTextureData ().Chunk (4), p => p[0] == 255 && p[1] == 0);
	}

	[Fact]
	public void Symbols_clone_through_native_code_without_sharing ()
	{
		var features = new FeaturesSymbol { center = new Vector2 (1, 2), corners = new[] { new Vector2 (3, 4), new Vector2 (5, 6), new Vector2 (7, 8), new Vector2 (9, 10) } };
		FeaturesSymbol copy = features.Clone ();
		Assert.Equal ((1f, 9f), (copy.center.x, copy.corners[3].x));
		// The clone must own a new corners array, not share the source's.
		Assert.NotSame (features.corners, copy.corners);

		var barcode = new BarcodeSymbol { data = new string ('x', 1100), corners = new Vector2[4] };
		// A 1100-character payload comes back 1023 characters long.
		Assert.Equal (1023, barcode.Clone ().data.Length);
		Assert.Equal (5f, new FaceSymbol { center = new Vector2 (5, 6) }.Clone ().center.x);
	}

	[Fact]
	public void Frames_clone_and_refuse_indices_past_the_symbol_count ()
	{
		var barcodes = new BarcodeSymbolFrame { frameNumber = 7, timestamp = 99 }.Clone ();
		Assert.Equal ((7, 99L, 0), (barcodes.frameNumber, barcodes.timestamp, barcodes.symbolCount));
		Assert.Empty (barcodes);
		// An empty frame has no symbols, so even index 0 must throw.
		Assert.Throws<IndexOutOfRangeException> (() => barcodes[0]);
		FaceSymbolFrame faces = new FaceSymbolFrame { frameNumber = 3 }.Clone ();
		Assert.Throws<IndexOutOfRangeException> (() => faces[0]);
		Assert.Equal (3, faces.frameNumber);
	}

	[Fact]
	public void Pose_copies_to_the_transform_at_a_rate_set_by_frame_time ()
	{
		// A quarter turn about z, at (1, 2, 3).
		var pose = new Matrix4x4 { m01 = -1, m10 = 1, m22 = 1, m03 = 1, m13 = 2, m23 = 3, m33 = 1 };
		// From the position checks, the new transform starts at the origin.
		var transform = new GameObject ().transform;

		(Time.time, Time.deltaTime) = (1, 0.01f);
		// With deltaTime 0.01 one call moves halfway, from 0 to (0.5, 1, 1.5).
		pose.CopyTo (transform);
		Assert.Equal ((0.5f, 1f, 1.5f), (transform.position.x, transform.position.y, transform.position.z));
		Time.time = 100;
		// Time.time jumps to 100, yet the step is again half the remaining distance, to (0.75,
		// 1.5, 2.25): time alone does not set the rate.
		pose.CopyTo (transform);
		Assert.Equal ((0.75f, 1.5f, 2.25f), (transform.position.x, transform.position.y, transform.position.z));
		Time.deltaTime = 0.02f;
		// At deltaTime 0.02 the pose is reached in full: z lands on 3, and the rotation (0, 0,
		// 0.7071, 0.7071) is a 90° turn about z.
		pose.CopyTo (transform);
		Assert.Equal ((0, 0, 0.7071f, 0.7071f), (transform.rotation.x, transform.rotation.y, MathF.Round (transform.rotation.z, 4), MathF.Round (transform.rotation.w, 4)));
		Assert.Equal (3f, transform.position.z);
	}
}
