using System;
using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Binds a game object to a features model; the behaviour shows the object where the model is found.
	/// </summary>
	[Serializable]
	public class FeaturesBinding
	{
		public GameObject gameobject;
		public TextAsset modelData;
		public TrackerBehavior behaviour;
	}
}
