/*
 * Mirrors one overlay onto another: each LateUpdate it copies rotation, scale, sprite enabled
 * state, sprite name and color from the source object. Setting SourceCell to null stops the
 * following and leaves the last copied values in place.
 */
using UnityEngine;

public class UIPuzzleCellSync : MonoBehaviour
{
	protected UISprite    _srcSprite;
	protected Transform   _srcTransform;
	protected UISprite    _sprite;
	protected Transform   _transform;

	public GameObject SourceCell {
		get {
			return _srcTransform.gameObject;
		}
		// Caches the source's transform and UISprite so that LateUpdate does no lookups.
		set {
			if (value == null) {
				_srcSprite = null;
				_srcTransform = null;
				return;
			}
			_srcTransform = value.transform;
			_srcSprite = value.GetComponent<UISprite>();
		}
	}

	void Awake()
	{
		_srcTransform = null;
		_srcSprite = null;
		_transform = transform;
		_sprite = GetComponent<UISprite>();
	}

	void LateUpdate()
	{
		if (_srcTransform == null) {
			// 追従できるソースが無いので何もしない
			return;
		}

		// Each property is written only when it differs from the source.
		if (_transform.localRotation != _srcTransform.localRotation) {
			_transform.localRotation = _srcTransform.localRotation;
		}
		if (_transform.localScale != _srcTransform.localScale) {
			_transform.localScale = _srcTransform.localScale;
		}
		if (_sprite.enabled != _srcSprite.enabled) {
			_sprite.enabled = _srcSprite.enabled;
		}
		if (_sprite.spriteName != _srcSprite.spriteName) {
			_sprite.spriteName = _srcSprite.spriteName;
		}
		if (_sprite.color != _srcSprite.color) {
			_sprite.color = _srcSprite.color;
		}

	}
}
