/*
 * Writes a reward's text, built from prefix and the reward, into the LocalizableBase on this
 * object. The component is cached on first use, and a missing component or null text leaves the
 * label unchanged.
 */
using I18n;
using UnityEngine;

public class AchievementRewardTextHelper : MonoBehaviourBase
{
	public string prefix;

	protected LocalizableBase _localizable;

	public void UpdateRewardText( SG2.MasterRewardData reward )
	{
		if( _localizable == null ) {
			LocalizableBase localizable = _transform.GetComponent<LocalizableBase>();
			if( localizable == null ) {
				return;
			}

			_localizable = localizable;
		}

		string text = MasterRewardFormatUtils.GetRewardText( prefix, reward );
		if( text == null ) {
			return;
		}

		_localizable.SetTranslated( text );
	}
}
