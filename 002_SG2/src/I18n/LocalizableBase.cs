using UnityEngine;

namespace I18n
{
	/// <summary>
	/// キー (i18nKey) と引数 (I18nParameters) から翻訳した文字列を表示する部品の基底。
	/// 表示先 (UILabel など) への書き込みは派生クラスが SetTranslated で行う。
	/// </summary>
	public abstract class LocalizableBase : MonoBehaviour
	{
		public string i18nKey;
		// true ならキーをプラットフォーム用のキーに置き換えてから翻訳する
		public bool needsPlatformLocalize;

		protected object[] _i18nParameters;
		// SetTranslated 済みなら Start で上書きしない
		protected bool _isTranslated;

		public string I18nKey
		{
			get { return i18nKey; }
			set { i18nKey = value; }
		}

		public object[] I18nParameters
		{
			get { return _i18nParameters; }
			set { _i18nParameters = value; }
		}

		protected virtual void Start()
		{
			if (!_isTranslated) {
				UpdateTranslation();
			}
		}

		public void UpdateTranslation()
		{
			if (string.IsNullOrEmpty(i18nKey)) {
				return;
			}
			string key = needsPlatformLocalize ? I18nInstance.LocalizeI18nKeyForPlatform(i18nKey) : i18nKey;
			SetTranslated(I18nInstance.Translate(key, _i18nParameters));
		}

		/// <summary>
		/// 翻訳済みの文字列をそのまま表示する
		/// </summary>
		public void SetTranslated(string text)
		{
			_isTranslated = true;
			SetText(text);
		}

		protected abstract void SetText(string text);
	}
}
