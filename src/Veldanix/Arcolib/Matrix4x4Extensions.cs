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
				// t is the frame time over 0.02 s, so a frame of 0.01 s goes half way, and one of 0.02 s
				// or more reaches the target.
				transform.rotation = Quaternion.Slerp (transform.rotation, rotation, Time.deltaTime / LerpTime);
			}
			// Column 3 of the matrix holds the translation.
			transform.position = Vector3.Lerp (transform.position, m.GetColumn (3), Time.deltaTime / LerpTime);
		}
	}
}
