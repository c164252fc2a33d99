using UnityEngine;


/// <summary>
/// モデルの向きや方向に関するアニメーションや処理に関する機能を提供するManagerクラス
/// </summary>
public class DirectionManager {
	
	
	#region 揺れる動きに関する処理

	/// <summary>
	/// タイマー値を更新し、揺れる動きの角度をアップデートするメソッド
	/// </summary>
	/// <param name="degree">Degree.</param>
	/// <param name="shakeDgreeIncrease">Shake dgree increase.</param>
	public static float IncreaseShakeDegree(float degree, float shakeDgreeIncrease) {
		// Keeps the phase in 0..360 when each step is under 360; for example 350 + 20 gives 10.
		degree += shakeDgreeIncrease;
		if (degree >= 360) {
			degree -= 360;
		}

		return degree;
	}
	
	/// <summary>
	/// 現在のタイマー値を角度に変換し、位置情報を返すメソッド
	/// </summary>
	/// <returns>The movement.</returns>
	/// <param name="degree">Degree.</param>
	/// <param name="shakingWidth">Shaking width.</param>
	public static float GetShakeMovement(float degree, float shakingWidth)
	{
		// Sine offset: degree 90 gives the full shakingWidth and degree 270 gives its negative.
		return Mathf.Sin(Mathf.Deg2Rad * degree) * shakingWidth;
	}
	#endregion
}
