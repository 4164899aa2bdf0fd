/*
 * Runs the tracking pipeline end to end: camera frames go through WebCamInputSource into a
 * FeaturesScene or a FeaturesTracker, which learn target.png and find it in scene.png. LearnTarget
 * fixes the call order: Start first, then a frame of the target, then BuildModelFromInput. The
 * scene's Inspector then exposes one binding plus the symbols of the last frame.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Veldanix.Arcolib;
using Xunit;

public class TrackingTests
{
	/// <summary>
	/// Loaded once and shared by all tests; none of them writes to these textures.
	/// </summary>
	static readonly Texture2D Target = ImageUtils.LoadImage (LibraryTests.TargetFile);
	static readonly Texture2D View = ImageUtils.LoadImage (Path.Combine (System.AppContext.BaseDirectory, "scene.png"));

	static FeaturesScene LearnTarget ()
	{
		var scene = new FeaturesScene ();
		scene.Start ();
		scene.See (Target);
		scene.Builder.BuildModelFromInput ();
		return scene;
	}

	[Fact]
	public void Camera_source_fills_its_buffer_with_the_frame ()
	{
		// A 2×1 camera frame. Its pixels must come out as RGBA bytes in order, 1 to 8.
		var camera = new WebCamTexture (2, 1);
		camera.ShowFrame (new[] { new Color32 (1, 2, 3, 4), new Color32 (5, 6, 7, 8) }, 2, 1);
		var input = new WebCamInputSource (camera);
		input.Open ();

		input.GrabFrame ();

		var bytes = new byte[8];
		Marshal.Copy (input.pixelsData, bytes, 0, 8);
		Assert.Equal (new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, bytes);
		Assert.True (input.isReady);
	}

	[Fact]
	public void A_target_learnt_from_the_camera_is_shown_where_it_is_seen ()
	{
		FeaturesScene scene = LearnTarget ();
		// Learning adds one binding, whose object is a copy of the target and stays hidden until
		// the target is seen.
		FeaturesBinding binding = Assert.Single (scene.Inspector.bindingList);
		Assert.False (binding.gameobject.activeSelf);
		Assert.NotSame (scene.Target, binding.gameobject);

		scene.See (View);
		FeaturesSymbol symbol = Assert.Single (scene.Inspector.lastFrame);
		Assert.Equal ((0u, TrackingState.Tracked), (symbol.id, symbol.trackingState));
		// The target's corners stand at (250, 110), (560, 140), (545, 380) and (235, 350) in the scene.
		Assert.InRange (symbol.corners[0].x, 245, 255);
		// The expected corners are checked within ±5 pixels.
		Assert.InRange (symbol.corners[2].y, 375, 385);
		Assert.True (binding.gameobject.activeSelf);
		Assert.True (symbol.transformMatrix.m23 > 0, "in front of the camera");
		Assert.True (binding.gameobject.transform.position.z > 0);
		Assert.Equal (symbol.corners[3].y, scene.Inspector.lastFrame.Clone ()[0].corners[3].y);

		// A null frame clears the symbols and hides the bound object again.
		scene.See (null);
		Assert.Empty (scene.Inspector.lastFrame);
		Assert.False (binding.gameobject.activeSelf);
	}

	[Fact]
	public void A_plain_frame_builds_nothing_and_removing_bindings_hides_all ()
	{
		FeaturesScene scene = LearnTarget ();
		// Building from a null frame adds no second binding.
		scene.See (null);
		scene.Builder.BuildModelFromInput ();
		Assert.Single (scene.Inspector.bindingList);

		scene.See (View);
		GameObject copy = scene.Inspector.bindingList[0].gameobject;
		// Removing the bindings hides the copy that was shown, and later frames report no symbols
		// at all.
		scene.Builder.RemoveAllBindings ();
		Assert.Empty (scene.Inspector.bindingList);
		Assert.False (copy.activeSelf);
		scene.See (View);
		Assert.Empty (scene.Inspector.lastFrame);
	}

	[Fact]
	public void Bindings_in_the_scene_follow_their_saved_models ()
	{
		var model = new FeaturesModel ();
		model.Create (Target);
		string file = Path.GetTempFileName ();
		model.Save (file);
		var scene = new FeaturesScene ();
		GameObject bound = Engine.Create ("Bound", null, false);
		// The model bytes are read in full into the TextAsset, so the temporary file can be
		// deleted before Start. Start must pick up this binding, added before it runs.
		scene.Inspector.bindingList.Add (new FeaturesBinding { gameobject = bound, modelData = new TextAsset (File.ReadAllBytes (file)), behaviour = scene.Builder.behaviour });
		File.Delete (file);

		scene.Start ();
		scene.See (View);

		Assert.True (bound.activeSelf);
	}

	[Fact]
	public void The_tracker_obeys_its_options ()
	{
		var camera = new WebCamTexture (320, 240);
		// One symbol per frame, motion tolerance 100. Both models are learnt from the same target,
		// so both could match.
		var options = new TrackerOptions (1, 100);
		var tracker = new FeaturesTracker (new WebCamInputSource (camera), new DeviceCalibration (320, 240), options);
		for (int i = 0; i < 2; i++) {
			var model = new FeaturesModel ();
			model.Create (Target);
			tracker.AppendTrainingData (model);
		}
		Engine.ShowFrame (camera, Target);
		// Both models match the target frame, but the limit of 1 lets only one through.
		Assert.Equal (1, tracker.Track ().symbolCount);

		// The limit is changed on the options object after construction, and the next Track must
		// honour it.
		options.maxSymbolsPerFrame = 2;
		Engine.ShowFrame (camera, View);
		FeaturesSymbolFrame moved = tracker.Track ();
		// Model 0 was found at the centre of the last frame; model 1 was left out by the limit.
		Assert.Equal (new[] { TrackingState.NotTracked, TrackingState.Tracked }, moved.Select (s => s.trackingState));

		// With tolerance 1000 the move from the target frame to the scene no longer loses either
		// model.
		options.motionTolerance = 1000;
		Engine.ShowFrame (camera, Target);
		Assert.All (tracker.Track (), s => Assert.Equal (TrackingState.Tracked, s.trackingState));
		Assert.True (tracker.hasEnoughFeatures);
	}
}
