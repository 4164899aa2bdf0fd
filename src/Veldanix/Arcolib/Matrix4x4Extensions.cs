using System.Runtime.InteropServices;
using UnityEngine;


namespace Veldanix.Arcolib
{
	public static class Matrix4x4Extensions
	{
		[DllImport ("arco", CallingConvention = CallingConvention.Cdecl)]
		static extern void MatrixOrientationToQuaternion (ref Matrix4x4 src, ref Quaternion dst);

		const float LerpTime = 0.02f;


		public static void CopyTo (this Matrix4x4 m, Transform transform, bool applyOrientation = true)
		{
			if (applyOrientation) {
				Quaternion rotation = Quaternion.identity;
				MatrixOrientationToQuaternion (ref m, ref rotation);
				// t is Time.time * 0.02, so it grows with elapsed time. At 10 s it is 0.2, and
				// from 50 s on it clamps to 1, so the pose snaps to the target.
				transform.rotation = Quaternion.Slerp (transform.rotation, rotation, Time.time * LerpTime);
			}
			// Column 3 of the matrix holds the translation.
			transform.position = Vector3.Lerp (transform.position, m.GetColumn (3), Time.time * LerpTime);
		}
	}
}
