// The start: plays the game's scenes from the command line.
//   vouchers [KEY=VALUE | WxH | drag=DX | redraw]...
//   features TARGET SCENE
using System;
using System.Linq;
using UnityEngine;
using Veldanix.Arcolib;

public static class Program
{
	public static int Main (string[] args)
	{
		if (args.Length > 0 && args[0] == "vouchers") return Vouchers (args.Skip (1).ToArray ());
		if (args.Length == 3 && args[0] == "features") return Features (args[1], args[2]);
		Console.Error.WriteLine ("usage: example vouchers [KEY=VALUE | WxH | drag=DX | redraw]...\n       example features TARGET SCENE");
		return 2;
	}

	static int Vouchers (string[] steps)
	{
		var scene = new VoucherScene ();
		bool started = false;
		foreach (string step in steps.Append ("end")) {
			bool action = step.StartsWith ("drag=") || step == "redraw" || step == "end";
			if (action && !started) {
				scene.Start ();
				started = true;
				Print ("start", scene.Describe ());
			}
			if (step.StartsWith ("drag=")) {
				scene.Drag (float.Parse (step.Substring (5)));
			} else if (step == "redraw") {
				scene.ScrollView._UseUpdate ();
			} else if (step.Contains ('=')) {
				string[] pair = step.Split ('=', 2);
				PlayerPrefs.SetInt (pair[0], int.Parse (pair[1]));
			} else if (step.Contains ('x')) {
				string[] size = step.Split ('x');
				Screen.width = int.Parse (size[0]);
				Screen.height = int.Parse (size[1]);
			}
			if (started && step != "end") Print (step, scene.Describe ());
		}
		return 0;
	}

	static int Features (string targetFile, string sceneFile)
	{
		Texture2D target = ImageUtils.LoadImage (targetFile);
		Texture2D view = ImageUtils.LoadImage (sceneFile);
		if (target == null || view == null) {
			Console.Error.WriteLine ("image not found");
			return 1;
		}
		var scene = new FeaturesScene ();
		scene.Start ();
		scene.See (target);
		var model = new FeaturesModel ();
		model.Create (target);
		Console.WriteLine ($"target quality: {model.qualityLevel:F2}");
		scene.Builder.BuildModelFromInput ();
		Print ("build from target", scene.Describe ());
		scene.See (view);
		Print ("scene", scene.Describe ());
		scene.See (null);
		Print ("blank", scene.Describe ());
		scene.Builder.BuildModelFromInput ();
		Print ("build from blank", scene.Describe ());
		scene.Builder.RemoveAllBindings ();
		Print ("remove all bindings", scene.Describe ());
		return 0;
	}

	static void Print (string step, System.Collections.Generic.IEnumerable<string> lines)
	{
		Console.WriteLine ($"[{step}]");
		foreach (string line in lines) Console.WriteLine ("  " + line);
	}
}
