// The run-time tracking scene, built as its scene file would build it: the tracker inspector, its
// behaviour and the model builder on one object, and a target object outside the scene.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veldanix.Arcolib;
using Veldanix.Arcolib.Integration;

public class FeaturesScene
{
	public GameObject Root, Target;
	public FeaturesTrackerInspector Inspector;
	public RuntimeFeaturesModelBuilder Builder;

	public FeaturesScene ()
	{
		Root = Engine.Create ("Tracking", null, false);
		Target = Engine.Create ("Target");
		Inspector = Root.AddComponent<FeaturesTrackerInspector> ();
		Builder = Root.AddComponent<RuntimeFeaturesModelBuilder> ();
		Builder.featuresInspector = Inspector;
		Builder.behaviour = Root.AddComponent<TrackerBehavior> ();
		Builder.target = Target;
	}

	public WebCamTexture Camera => (WebCamTexture)Inspector.GetTracker ().input.texture;

	public void Start ()
	{
		Root.SetActive (true);
		Engine.Frame (Root);
	}

	/// <summary>
	/// The camera sees the image (a blank frame for null) for one frame.
	/// </summary>
	public void See (Texture2D image)
	{
		Engine.ShowFrame (Camera, image);
		Engine.Frame (Root);
	}

	public IEnumerable<string> Describe ()
	{
		FeaturesSymbolFrame frame = Inspector.lastFrame;
		yield return $"frame {frame.frameNumber}: {frame.symbolCount} symbol(s), {Inspector.bindingList.Count} binding(s)";
		foreach (FeaturesSymbol symbol in frame)
			yield return $"  symbol {symbol.id} {symbol.trackingState} center={symbol.center} corners={string.Join (" ", symbol.corners)} position={(Vector3)symbol.transformMatrix.GetColumn (3)}";
		foreach (FeaturesBinding binding in Inspector.bindingList) {
			Transform t = binding.gameobject.transform;
			yield return $"  copy {(binding.gameobject.activeSelf ? "active" : "inactive")} position={t.position} rotation={t.rotation}";
		}
	}
}
