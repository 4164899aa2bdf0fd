using System.Collections.Generic;
using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Runs a features tracker on the camera: binding i follows the symbol with id i.
	/// </summary>
	public class FeaturesTrackerInspector : MonoBehaviour
	{
		public List<FeaturesBinding> bindingList = new List<FeaturesBinding> ();

		[SerializeField] int requestedWidth = 640;
		[SerializeField] int requestedHeight = 480;

		private FeaturesTracker _tracker;


		/// <summary>
		/// The symbols of the last tracked frame.
		/// </summary>
		public FeaturesSymbolFrame lastFrame { get; private set; }


		void Start ()
		{
			InputSource input = new WebCamInputSource (new WebCamTexture (requestedWidth, requestedHeight));
			input.Open ();
			_tracker = new FeaturesTracker (input, new DeviceCalibration (input.width, input.height), TrackerOptions.Default);
			// Every binding appends a model, read or not, so that model indices stay binding indices.
			foreach (FeaturesBinding binding in bindingList) {
				FeaturesModel model = new FeaturesModel ();
				model.Read (binding.modelData);
				_tracker.AppendTrainingData (model);
			}
		}


		void Update ()
		{
			if (!_tracker) return;
			FeaturesSymbolFrame frame = _tracker.Track ();
			lastFrame = frame;
			for (int i = 0; i < bindingList.Count; i++) {
				ISymbol symbol = null;
				foreach (FeaturesSymbol found in frame) {
					if (found.id == i) symbol = found;
				}
				bindingList[i].behaviour.UpdateBinding (bindingList[i].gameobject, symbol);
			}
		}


		public FeaturesTracker GetTracker ()
		{
			return _tracker;
		}
	}
}
