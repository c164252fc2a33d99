/*
 * One parallax layer of a scenario. On Create it fills a strip wide enough for the stage with
 * sprites drawn from its elements in permuted order, laying them out from x = 1 toward the left.
 * On UpdatePosition it follows the camera scroll scaled by fixedness. Element sizes are read from
 * the atlas when the layer is constructed; objects and sprites are built once per Create, and
 * SetColor tints all of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScenarioLayer : MonoConstructable
{
	[System.Serializable]
	public class ScenarioElement
	{
		public string spriteName;
		public int spriteDepth;
		public int xOffset;
		public int yOffset;
		[System.NonSerialized]
		public int width;
		[System.NonSerialized]
		public int height;
	}
	
	public class ScenarioObject
	{
		public int elemIndex;
		public int xPos;
		public int yPos;
	}
	
	public GameObject atlas;
	public int baseDepth;
	public Vector2 fixedness = Vector2.one;
	public ScenarioElement[] elements;
	
	protected int _screenWidth;
	protected int _screenHeight;
	protected UIAtlas _uiAtlas;
	protected int _minWidth;
	protected QuickPerm<int> _permutator;
	
	public List<ScenarioObject> _objects;
	protected List<UISprite> _sprites;
	
	protected override bool OnConstruct ()
	{
		_uiAtlas = atlas.GetComponent<UIAtlas>();
		// Point filtering is applied to the whole shared atlas texture.
		_uiAtlas.texture.filterMode = FilterMode.Point;
		
		float ratio = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		
		_screenHeight = Mathf.CeilToInt(Screen.height * ratio);
		_screenWidth = Mathf.CeilToInt(Screen.width * ratio);
		
		// get the width of a sprite
		foreach (ScenarioElement elem in elements)
		{
			UIAtlas.Sprite uiSprite = _uiAtlas.GetSprite(elem.spriteName);
			// Each element's stored width is one less than the sprite's inner width in the atlas.
			elem.width = Mathf.RoundToInt(uiSprite.inner.width) - 1;
			elem.height = Mathf.RoundToInt(uiSprite.inner.height);
		}
		
		return true;
	}
	
	public void Create(int minWidth)
	{
		Construct();
		_permutator = null;
		
		// The layer moves by pos·fixedness, so relative to the stage it scrolls only (1 −
		// fixedness.x) of the range. Example: minWidth 2000, fixedness.x 0.5 and a 960-wide screen
		// give 1000 + 960 = 1960.
		_minWidth = Mathf.CeilToInt(minWidth * (1.0f - fixedness.x));
		_minWidth += _screenWidth;
		
		float elemWidth = CalculateAverageElemWidth();
		
		// These averages only size the lists' initial capacity.
		int maxDisplayElems = Mathf.CeilToInt(_minWidth / elemWidth);
		_objects = new List<ScenarioObject>(maxDisplayElems);
		
		int maxVisibleElems = Mathf.CeilToInt(_screenWidth / elemWidth);
		_sprites = new List<UISprite>(maxVisibleElems);
		
		ScenarioObject obj;
		ScenarioElement elem;
		
		// first, assign objects to the stage
		int xPos = 0;
		// Each element's width plus xOffset must be positive, or this loop never ends. The loop
		// stops only once xPos passes _minWidth, so the strip always covers it.
		while (xPos <= _minWidth)
		{
			obj = CreateRandomObject();
			elem = elements[obj.elemIndex];
			
			// With the BottomRight pivot, each sprite's right edge sits here. For elements 100
			// wide, objects land at x = 1, -99, -199 and so on.
			obj.xPos = -(xPos - 1);
			obj.yPos = elem.yOffset;
			
			xPos += elem.width + elem.xOffset;
			
			_objects.Add(obj);
		}
		
		SetVisibleRegion();
	}
	
	protected ScenarioObject CreateRandomObject()
	{
		ScenarioObject obj = new ScenarioObject();
			
		if (elements.Length > 1)
		{
			// The permutator is built lazily over every element index and is discarded in Create,
			// so each build starts fresh.
			if (_permutator == null)
			{
				int[] indexes = new int[elements.Length];
				for (int i = 0; i < indexes.Length; ++i) {
					indexes[i] = i;
				}
				
				_permutator = new QuickPerm<int>(indexes);
			}
			
			obj.elemIndex = _permutator.GetNext();
		}
		else
		{
			obj.elemIndex = 0;
		}
		
		return obj;
	}
	
	protected float CalculateAverageElemWidth()
	{
		int sum = 0;
		foreach (ScenarioElement elem in elements)
		{
			sum += elem.width;
		}
		
		return (float)sum / (float)elements.Length;
	}
	
	protected void SetVisibleRegion()
	{
		ScenarioObject obj;
		// A sprite is created for every laid-out object.
		for (int i = 0; i < _objects.Count; ++i)
		{
			obj = _objects[i];
			CreateObject("Obj" + i, obj);
		}
	}
	
	protected UISprite CreateObject(string goName, ScenarioObject obj)
	{
		ScenarioElement elem = elements[obj.elemIndex];
		
		GameObject go = new GameObject(goName);
		UISprite uiSprite = go.AddComponent<UISprite>();
		
		uiSprite.pivot = UIWidget.Pivot.BottomRight;
		go.layer = gameObject.layer;
		Transform t = go.transform;
		t.parent = _transform;
		t.localPosition = new Vector3(obj.xPos, obj.yPos, 0);
		t.localRotation = Quaternion.identity;
		
		uiSprite.atlas = _uiAtlas;
		uiSprite.spriteName = elem.spriteName;
		uiSprite.depth = baseDepth + elem.spriteDepth;
		uiSprite.MakePixelPerfect();
		
		_sprites.Add(uiSprite);
		
		return uiSprite;
	}
	
	public void UpdatePosition(Vector3 pos)
	{
		Vector3 posNow = _transform.localPosition;

		// A fixedness of 0.01 or less pins that axis at 0. Otherwise, a scroll x of 300 with
		// fixedness 0.5 puts the layer at 150.
		if (fixedness.x <= 0.01f) {
			posNow.x = 0.0f;
		}
		else {
			posNow.x = Mathf.Round(pos.x * fixedness.x);
		}
		
		if (fixedness.y <= 0.01f) {
			posNow.y = 0.0f;
		}
		else {
			posNow.y = Mathf.Round(pos.y * fixedness.y);
		}
		_transform.localPosition = posNow;
	}
	
	public void SetColor(Color color)
	{
		// _sprites exists only after Create, so a colour set earlier tints nothing.
		if(_sprites != null) {
			for(int i = 0;i < _sprites.Count;i++) {
				_sprites[i].color = color;
			}
		}
	}
}
