using System;

/// <summary>
/// スーパーチェインの合計ダメージを表示し、displayTime 後に隠して onComplete を呼ぶ
/// </summary>
public class UISuperChainTotalLabel : UISuperChainGrade
{
	public string format = "{0:#,0}";

	public void StartUI(uint value, Action onComplete)
	{
		Show(string.Format(format, value), onComplete);
	}
}
