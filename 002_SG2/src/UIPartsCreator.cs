/*
 * Builds shared UI pieces: rows of ability icons laid out to the right of a header icon, the
 * "none" label shown when a character has no ability, speech balloons, and standalone character
 * proxies. The scene object named UIPartsCreator supplies the templates, and it is found,
 * constructed and kept across scene loads on first use of Instance. ResetAbilityIcon undoes
 * CreateAbilityIcon by deleting the AbilityIcon_N children it named, and both end by updating the
 * none text.
 */
using JsonFx.Json;
using SG2;
using UnityEngine;

public class UIPartsCreator : MonoConstructable
{
	public const float ABILITY_HEADER_OFFSET = 10f;

	public const float ABILITY_ICON_OFFSET = 15f;

	public const float DEFAULT_ABILITY_HEADER_ICON_WIDTH = 48f;

	public const float DEFAULT_ABILITY_ICON_WIDTH = 48f;

	public const string CHARACTER_NAME_RUBY_FORMAT = "({0})";

	[SerializeField]
	protected GameObject abilityIconTemplate;

	[SerializeField]
	protected GameObject balloonTexturePrefab;

	[SerializeField]
	protected GameObject balloonPrefab;

	private static UIPartsCreator _instance;

	public static UIPartsCreator Instance
	{
		get
		{
			// If no such object is found, or it lacks the component, null is returned and the
			// search repeats on the next access.
			if (_instance == null)
			{
				GameObject gameObject = GameObject.Find("UIPartsCreator");
				if (gameObject != null)
				{
					_instance = gameObject.GetComponent<UIPartsCreator>();
					if (_instance != null)
					{
						_instance.Construct();
						UnityEngine.Object.DontDestroyOnLoad(gameObject);
					}
				}
			}
			return _instance;
		}
	}

	protected override bool OnConstruct()
	{
		base.OnConstruct();
		return true;
	}

	public void ResetAbilityIcon(UserCharacterProxy characterProxy, Transform transHeaderIcon, Transform transNoneText)
	{
		// Deletes AbilityIcon_0, AbilityIcon_1 and so on under the header's parent, stopping at
		// the first missing index, so icons after a gap are left behind.
		int num = 0;
		bool flag = true;
		while (flag)
		{
			flag = false;
			Transform transform = transHeaderIcon.parent.transform;
			if (transform != null)
			{
				Transform transform2 = transform.Find("AbilityIcon_" + num);
				if (transform2 != null)
				{
					UnityEngine.Object.Destroy(transform2.gameObject);
					flag = true;
				}
			}
			num++;
		}
		SetNoneText(transNoneText, characterProxy);
	}

	public bool CreateAbilityIcon(Transform transHeaderIcon, UserCharacterProxy characterProxy, UISimpleGrid grid, Transform transNoneText, bool hasParentPopup, bool isEnablePushEvent, AbilityIcon.OnPressIconDelegate onPressEvent = null, float abilityIconPositionZ = 0f)
	{
		bool result = false;
		// Icons are built only when all four checks pass; otherwise the result stays false and
		// only the none text is updated.
		if (characterProxy != null && characterProxy.HasAbility && characterProxy.abilityDatas != null && transHeaderIcon != null)
		{
			result = true;
			Vector3 localPosition = new Vector3(0f, 0f, 0f);
			if (transHeaderIcon != null)
			{
				localPosition = transHeaderIcon.transform.localPosition;
				UISprite component = transHeaderIcon.gameObject.GetComponent<UISprite>();
				if (component != null)
				{
					// The starting x is placed past the header using localScale.x as its width
					// plus the 10 unit header offset: a left pivot adds the full width, a centre
					// pivot half, a right pivot none. For a left-pivot header at x 0 with scale
					// 48, x becomes 58.
					if (component.pivot == UIWidget.Pivot.TopLeft || component.pivot == UIWidget.Pivot.Left || component.pivot == UIWidget.Pivot.BottomLeft)
					{
						localPosition.x += component.transform.localScale.x + 10f;
					}
					else if (component.pivot == UIWidget.Pivot.Top || component.pivot == UIWidget.Pivot.Center || component.pivot == UIWidget.Pivot.Bottom)
					{
						localPosition.x += component.transform.localScale.x * 0.5f + 10f;
					}
					else if (component.pivot == UIWidget.Pivot.TopRight || component.pivot == UIWidget.Pivot.Right || component.pivot == UIWidget.Pivot.BottomRight)
					{
						localPosition.x += 10f;
					}
				}
				else
				{
					localPosition.x += 34f;
				}
			}
			for (int i = 0; i < characterProxy.abilities.Length; i++)
			{
				UISprite component2 = abilityIconTemplate.GetComponent<UISprite>();
				if (component2 != null)
				{
					// The sprite name is written on the template itself before cloning, so each
					// clone starts with its ability's sprite and the template keeps the last one
					// set.
					component2.spriteName = characterProxy.abilityDatas[i].abilityId;
				}
				GameObject gameObject = NGUIUtils.Instantiate(abilityIconTemplate, transHeaderIcon.parent.transform);
				gameObject.name = "AbilityIcon_" + i;
				if (abilityIconPositionZ != 0f)
				{
					localPosition.z = abilityIconPositionZ;
				}
				BoxCollider component3 = gameObject.GetComponent<BoxCollider>();
				Vector3 center = component3.center;
				center.z = -5f;
				component3.center = center;
				UISprite component4 = gameObject.GetComponent<UISprite>();
				// x is a running cursor: it moves half the icon width to the icon's centre, places
				// the icon, then moves another half width plus the 15 unit gap. Tracing 48 wide
				// icons from 58: first centre 82, cursor 121, second centre 145.
				if (component4 != null)
				{
					localPosition.x += component4.transform.localScale.x * 0.5f;
				}
				else
				{
					localPosition.x += 24f;
				}
				gameObject.transform.localPosition = localPosition;
				if (component4 != null)
				{
					localPosition.x += component4.transform.localScale.x * 0.5f + 15f;
				}
				else
				{
					localPosition.x += 39f;
				}
				AbilityIcon component5 = gameObject.GetComponent<AbilityIcon>();
				if (component5 != null)
				{
					component5.SetAbilityInfo(characterProxy.abilityDatas[i], hasParentPopup, isEnablePushEvent, onPressEvent);
				}
				else
				{
					Dbg.Error("<<AbilityIcon error>> AbilityIcon script is null");
				}
				// Given a grid, each icon gets a draggable component that points at it.
				if (grid != null)
				{
					UISimpleGridDraggable uISimpleGridDraggable = gameObject.gameObject.AddComponent<UISimpleGridDraggable>();
					uISimpleGridDraggable.grid = grid;
				}
			}
		}
		SetNoneText(transNoneText, characterProxy);
		return result;
	}

	public void SetNoneText(Transform targetTransform, UserCharacterProxy characterProxy)
	{
		// The label is hidden when there is no proxy or the proxy has an ability; otherwise it
		// shows the no-skill text, but only if the localized label helper is present.
		if (characterProxy == null)
		{
			if (targetTransform != null && targetTransform.gameObject != null)
			{
				NGUIUtils.SetActiveSelf(targetTransform, false);
			}
		}
		else if (characterProxy.HasAbility)
		{
			if (targetTransform != null && targetTransform.gameObject != null)
			{
				NGUIUtils.SetActiveSelf(targetTransform, false);
			}
		}
		else if (targetTransform != null && targetTransform.gameObject != null)
		{
			LocalizedUISysFontLabelHelper component = targetTransform.gameObject.GetComponent<LocalizedUISysFontLabelHelper>();
			if (component != null)
			{
				component.I18nKey = "menu.character_info.not_leaderskill";
				NGUIUtils.SetActiveSelf(targetTransform, true);
			}
		}
	}

	public static void SetUISysFontText(Transform transTarget, string text)
	{
		if (transTarget != null && transTarget.gameObject != null)
		{
			UISysFontLabel component = transTarget.gameObject.GetComponent<UISysFontLabel>();
			if (component != null)
			{
				component.Text = text;
			}
		}
	}

	public GameObject CreateBalloon(BalloonManager.BalloonPlaceKind placeKind, BalloonManager.BalloonIndexKind indexKind, Transform parent, Vector3 position)
	{
		// Textures are loaded and attached before the balloon is moved to its position and shown.
		GameObject gameObject = NGUIUtils.InstantiateFarAway(balloonPrefab, parent);
		if (gameObject != null)
		{
			BalloonController component = gameObject.GetComponent<BalloonController>();
			component.BalloonTextures = BalloonManager.LoadBalloonTexture(balloonTexturePrefab, gameObject.transform, placeKind, indexKind);
			gameObject.transform.localPosition = position;
			component.StartShow();
		}
		return gameObject;
	}

	public static UserCharacterProxy CreateVirtualUserCharacterProxy(uint characterId, uint level, uint skillLevel, uint luck)
	{
		// Builds a proxy from bare data with zero experience and null for the remaining
		// constructor arguments.
		UserCharacterData userCharacterData = new UserCharacterData();
		userCharacterData.characterId = characterId;
		userCharacterData.level = level;
		userCharacterData.skillLevel = skillLevel;
		userCharacterData.experiencePoints = 0u;
		return new UserCharacterProxy(null, userCharacterData, luck, null, null);
	}
}
