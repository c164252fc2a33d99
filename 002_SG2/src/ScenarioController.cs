/*
 * Drives a scrolling background scene made of ScenarioLayer children. The static Create loads the
 * scene prefab from an asset bundle, instantiates it under the stage, and hands it the bundle
 * handle and minimum width. After that, every LateUpdate passes the camera's scroll position to
 * the layers and advances any colour fade across them. The instance keeps the bundle handle until
 * Unload or destruction releases it, and it can also shake itself vertically.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScenarioController : MonoConstructable
{
	public delegate void OnDidCreateHandler(ScenarioController ally);
	public Color backgroundColor;
	
	protected AssetBundleHandle _bundleHandle;
	protected List<ScenarioLayer> _layers;
	protected Vector3 _lastPos;
	protected Camera _uiCamera;
	protected StageCamera stageCamera;
	protected UIPanel _panel;
	protected Color _fadeNowColor = Color.white;
	protected Color _fadeSrcColor = Color.white;
	protected Color _fadeDstColor = Color.white;
	protected float _fadeTotalTime = 0.0f;
	protected float _fadeElapsedTime = 0.0f;
	
	// Variables for shake
	Vector3 shakeOffs;
	Vector3 startPos;
	float shakeTime = 0f;
	float shakeTargetTime;
	float shakeSpeed;
	float shakeRange;
	bool isShake = false;
	
	public static string GetResourceId(uint scenarioId)
	{
		return string.Format("scenarios/{0}.u3d", scenarioId);
	}

	/// <summary>
	/// The load operation is appended to ops so the caller can track it. complete receives null
	/// when the bundle fails to load, and otherwise receives the constructed controller.
	/// </summary>
	public static void Create(
		uint scenarioId,
		bool asyncRead,
		bool asyncLoad,
		ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ops,
		Transform stage,
		int minWidth,
		Vector3 pos,
		OnDidCreateHandler complete
	)
	{
		AssetBundleManager abm = AssetBundleManager.Instance;
		
		string resourceId = GetResourceId(scenarioId);
		
		OperationQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperation op = abm.Load(resourceId, "scenario", typeof(GameObject),
			asyncRead, asyncLoad,
			delegate(AssetBundleHandle handle) {
				if (handle == null) {
					complete(null);
				}
				else {
					GameObject prefab = (GameObject)handle.Obj;
					GameObject go = NGUIUtils.Instantiate(prefab, stage);
					go.name = "Scenario";
					go.transform.localPosition = pos;
					ScenarioController sz = go.GetComponent<ScenarioController>();
					sz.Create(minWidth, handle);
					complete(sz);
				}
			}
		);
		
		ops.Add(op);
	}
	
	protected override bool OnConstruct ()
	{
		_layers = new List<ScenarioLayer>(_transform.childCount);
		// Starting at infinity means the first UpdatePosition never matches, so the layers are
		// always placed once.
		_lastPos = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		
		ScenarioLayer l;
		// Only direct children that have a ScenarioLayer become layers.
		foreach (Transform t in _transform) {
			l = t.GetComponent<ScenarioLayer>();
			if (l != null) {
				_layers.Add(l);
			}
		}
		
		return true;
	}
	
	public void Create(int minWidth, AssetBundleHandle bundleHandle)
	{
		Construct();
		_bundleHandle = bundleHandle;
		
		_uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		_uiCamera.backgroundColor = backgroundColor;
		stageCamera = _uiCamera.GetComponent<StageCamera>();
		
		_panel = gameObject.AddComponent<UIPanel>();
		
		foreach (ScenarioLayer layer in _layers) {
			layer.Create(minWidth);
		}
		
		UpdatePosition();
	}
	
	public void Unload(bool destroy)
	{
		if (_bundleHandle != null) {
			// The field is cleared before Release, so the OnDestroy call that follows a destroying
			// Unload finds nothing left to release.
			AssetBundleHandle handle = _bundleHandle;
			_bundleHandle = null;
			handle.Release();
		}
		
		if (destroy) {
			Destroy(gameObject);
		}
	}
	
	protected void OnDestroy ()
	{
		Unload(false);
	}
	
	public void UpdatePosition()
	{
		// StageCamera's scroll position, when it exists, takes priority over the camera transform.
		Vector3 pos = _uiCamera.transform.localPosition;
		if (stageCamera != null) {
			pos = stageCamera.ScrollPosition;
		}
		
		// The panel is marked static only on frames where the position did not change.
		if (_lastPos == pos) {
			_panel.widgetsAreStatic = true;
			return;
		}
		
		_lastPos = pos;
		
		foreach (ScenarioLayer l in _layers) {
			l.UpdatePosition(pos);
		}
		_panel.widgetsAreStatic = false;
	}
	
	protected void LateUpdate ()
	{
		if (_uiCamera != null) {
			// The flag is reset each frame, so it ends as true only when UpdatePosition finds no
			// movement.
			_panel.widgetsAreStatic = false;
			UpdatePosition();
			UpdateLayerFadeColor();
		}
	}
	
	public void UpdateLayerFadeColor()
	{
		if (_fadeTotalTime == 0.0f) {
			return;
		}
		
		// is_end is read before the time advances, so the frame that reaches the end applies the
		// exact target colour and only then stops the fade. Example: white to black over 1 s, at
		// 0.5 s elapsed, gives 50% grey.
		bool is_end = (_fadeElapsedTime >= _fadeTotalTime);
		if(_fadeElapsedTime < _fadeTotalTime) {
			_fadeNowColor = Color.Lerp(_fadeSrcColor,_fadeDstColor,(_fadeElapsedTime / _fadeTotalTime));
		}
		else {
			_fadeNowColor = _fadeDstColor;
		}
		if(_layers != null) {
			for(int i = 0;i < _layers.Count;i++) {
				_layers[i].SetColor(_fadeNowColor);
			}
		}
		_fadeElapsedTime += Time.deltaTime;
		
		if(is_end) {
			_fadeTotalTime = 0.0f;
		}
	}
	
	public void SetLayerFadeColor(  Color color,
									float time)
	{
		if(time <= 0.0f) {
			SetLayerColor(color);
			return;
		}
		
		// A new fade starts from whatever colour is showing now, so interrupting a fade does not
		// jump.
		_fadeSrcColor = _fadeNowColor;
		_fadeDstColor = color;
		_fadeElapsedTime = 0.0f;
		_fadeTotalTime = time;
	}
	
	public void SetLayerColor(Color color)
	{
		_fadeTotalTime = 0.0f;
		_fadeNowColor = color;
		if(_layers != null) {
			for(int i = 0;i < _layers.Count;i++) {
				_layers[i].SetColor(color);
			}
		}
	}
	
	public void Shake(float target_time,float speed,float range)
	{
		shakeTargetTime = target_time;
		shakeSpeed = speed;
		shakeRange = range;
		
		shakeTime = 0f;
		// Calling Shake again while shaking only changes the parameters and restarts the timer, so
		// only one coroutine runs at a time.
		if(isShake == false) {
			isShake = true;
			StartCoroutine(_shake());
		}
	}
	IEnumerator _shake()
	{
		float deg = 0f;
		startPos = transform.localPosition;
		while( shakeTime < shakeTargetTime )
		{
			shakeTime += Time.deltaTime;
			// speed is in degrees per frame, and the constant converts degrees to radians, so the
			// offset is range·sin on y only.
			deg += shakeSpeed;
			
			float sin = Mathf.Sin( deg * 0.01745329251994329576923690768489f );
			shakeOffs.y = shakeRange * sin;
			Vector3 pos = startPos + shakeOffs;
			transform.localPosition = pos;
			yield return null;
		}
		// The scene returns to the position captured when this shake began.
		transform.localPosition = startPos;
		
		isShake = false;
	}
}
