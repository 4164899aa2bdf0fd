using System.Collections.Generic;
using UnityEngine;

namespace Veldanix.Arcolib
{
	/// <summary>
	/// Shows a bound object where its symbol is tracked, and hides it otherwise.
	/// </summary>
	public class TrackerBehavior : MonoBehaviour
	{
		private readonly List<GameObject> _shown = new List<GameObject> ();


		/// <summary>
		/// A null symbol means that the frame has none for this object.
		/// </summary>
		public void UpdateBinding (GameObject target, ISymbol symbol)
		{
			if (symbol != null && symbol.trackingState == TrackingState.Tracked) {
				if (!_shown.Contains (target)) _shown.Add (target);
				target.SetActive (true);
				symbol.transformMatrix.CopyTo (target.transform);
			} else {
				target.SetActive (false);
			}
		}


		/// <summary>
		/// Hides every object shown so far and forgets them.
		/// </summary>
		public void Reset ()
		{
			foreach (GameObject shown in _shown) shown.SetActive (false);
			_shown.Clear ();
		}
	}
}
