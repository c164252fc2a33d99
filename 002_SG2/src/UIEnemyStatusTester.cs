/*
 * Builds a test panel in Awake. The panel has 14 toggle buttons in rows of four, each with a
 * hidden marker sprite drawn over it, plus an enter button and a reset button. Pressing a toggle
 * flips its marker and adds or removes the matching EnemySkillStatusIconType in _typeList. Enter
 * hands that list to statusIcon.SetIcon. Reset calls statusIcon.Reset and clears both the list and
 * every marker. The inspector must assign statusIcon and statusIconAtlas before Awake, because
 * buttons are built from the atlas and presses are forwarded to the icon.
 */
using UnityEngine;

using System.Collections.Generic;

public class UIEnemyStatusTester : MonoBehaviour
{
	
	public UIEnemyStatusIcon statusIcon;
	public UIAtlas statusIconAtlas;
	/// <summary>
	/// Both arrays have 14 slots, the same count as the loop bound and the cases in GetSpriteName.
	/// One index ties together a button, its marker and an enum value.
	/// </summary>
	protected SimpleButton[] _btn = new SimpleButton[14];
	protected UISprite[] _spriteMark = new UISprite[14];
	
	protected List<EnemySkillStatusIconType> _typeList = new List<EnemySkillStatusIconType>();
	
	void Awake()
	{
		float interval = 40.0f;
		float addX;
		float addY;
		// Each row holds four slots spaced 40 apart. For example, i=5 gives row 1, so addX=40 and
		// addY=40; i=13 gives addX=40 and addY=120.
		for(int i=0;i<14;i++ )
		{
			if(i < 4)
			{
				addX = interval * i;
				addY = 0.0f;
			}else if(i < 8)
			{
				addX = interval * (i-4);
				addY = interval;
			}else if(i < 12)
			{
				addX = interval * (i-8);
				addY = interval*2;
			}
			else
			{
				addX = interval * (i-12);
				addY = interval*3;
			}
			
			GameObject buttonObj = new GameObject( "button" + i );
			buttonObj.layer = gameObject.layer;
			buttonObj.transform.parent = gameObject.transform;
			UISprite bttonSprite = buttonObj.AddComponent< UISprite >();
			bttonSprite.atlas = statusIconAtlas;
			bttonSprite.spriteName = GetSpriteName(i);
			bttonSprite.MakePixelPerfect();
			
			bttonSprite.transform.localPosition = new Vector3(addX, addY, 0f);
			buttonObj.AddComponent<BoxCollider>();
			_btn[i] = buttonObj.AddComponent< SimpleButton >();
			// Component.name renames the GameObject, replacing the "button"+i name set above.
			// OnPress parses this number back out of the name, so it must stay a plain integer
			// string.
			_btn[i].name = i.ToString();
			_btn[i].OnPressDelegate = OnPress;
			
			GameObject maskObj = new GameObject( "mark" + i);
			maskObj.layer = gameObject.layer;
			maskObj.transform.parent = gameObject.transform;
			_spriteMark[i] = maskObj.AddComponent< UISprite >();
			_spriteMark[i].atlas = statusIconAtlas;
			_spriteMark[i].spriteName = "SCGage_graph";
			_spriteMark[i].MakePixelPerfect();
			
			_spriteMark[i].transform.localPosition = new Vector3(addX, addY, 0f);
			// The marker is scaled to 30% and stays disabled until its button is toggled on.
			_spriteMark[i].transform.localScale *= 0.3f;
			_spriteMark[i].enabled = false;
			
		}
		
		// The enter button sits at (0,-80) and the reset button at (100,-80), both below the grid.
		GameObject posButtonObj = new GameObject( "buttonEnter" );
		posButtonObj.layer = gameObject.layer;
		posButtonObj.transform.parent = gameObject.transform;
		UISprite posSprite = posButtonObj.AddComponent< UISprite >();
		posSprite.atlas = statusIconAtlas;
		posSprite.spriteName = "SCGage_btnB";
		posSprite.MakePixelPerfect();
		
		posSprite.transform.localPosition = new Vector3(0f, -80f, 0f);
		posButtonObj.AddComponent<BoxCollider>();
		SimpleButton posButton = posButtonObj.AddComponent< SimpleButton >();
		posButton.OnPressDelegate = OnPressEnter;
		
		GameObject initButtonObj = new GameObject( "buttonReset" );
		initButtonObj.layer = gameObject.layer;
		initButtonObj.transform.parent = gameObject.transform;
		UISprite initSprite = initButtonObj.AddComponent< UISprite >();
		initSprite.atlas = statusIconAtlas;
		initSprite.spriteName = "SCGage_btnA";
		initSprite.MakePixelPerfect();
		
		initSprite.transform.localPosition = new Vector3(100, -80f, 0f);
		initButtonObj.AddComponent<BoxCollider>();
		SimpleButton initButton = initButtonObj.AddComponent< SimpleButton >();
		initButton.OnPressDelegate = OnPressReset;
		
	}
	
	public void OnPress(bool isDown, SimpleButton button)
	{
		int index = int.Parse(button.name);
		// The enum value is the button index itself, so the enum's numeric order decides which
		// type each sprite's button stands for.
		EnemySkillStatusIconType type = (EnemySkillStatusIconType)index;
		
		// Only press-down toggles the state; the release is ignored.
		if(isDown)
		{
			if(!_spriteMark[index].enabled)
			{
				_spriteMark[index].enabled = true;
				// The marker state and list membership change together, so a type is added only
				// while its marker was off and is never added twice. Remove then finds the entry
				// added earlier.
				_typeList.Add(type);
			}else{
				_spriteMark[index].enabled = false;
				_typeList.Remove(type);
			}
		}
	}
	
	public void OnPressEnter(bool isDown, SimpleButton button)
	{
		if(isDown)
		{
			// The list object itself is passed, not a snapshot of its contents.
			statusIcon.SetIcon( _typeList );
		}
	}
	
	public void OnPressReset(bool isDown, SimpleButton button)
	{
		if(isDown)
		{
			statusIcon.Reset();
			_typeList.Clear();
			// Every marker is turned off here, so the markers match the list that was just
			// emptied.
			for(int i=0;i<14;i++)
			{
				_spriteMark[i].enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Indexes 0–11 cycle orange, blue, purple, green, with suffix i/4+1; for example, i=6 gives
	/// purple_2. Index 12 is pow, 13 is hp, and any other index returns an empty string.
	/// </summary>
	protected string GetSpriteName(int i)
	{
		string spriteName = string.Empty;
		
		if(i == 0)
		{
			spriteName = "battleStatus_orange_1_S";
		}else if(i==1)
		{
			spriteName = "battleStatus_blue_1_S";
		}else if(i==2)
		{
			spriteName = "battleStatus_purple_1_S";
		}else if(i==3)
		{
			spriteName = "battleStatus_green_1_S";
		}else if(i==4)
		{
			spriteName = "battleStatus_orange_2_S";
		}else if(i==5)
		{
			spriteName = "battleStatus_blue_2_S";
		}else if(i==6)
		{
			spriteName = "battleStatus_purple_2_S";
		}else if(i==7)
		{
			spriteName = "battleStatus_green_2_S";
		}else if(i==8)
		{
			spriteName = "battleStatus_orange_3_S";
		}else if(i==9)
		{
			spriteName = "battleStatus_blue_3_S";
		}else if(i==10)
		{
			spriteName = "battleStatus_purple_3_S";
		}else if(i==11)
		{
			spriteName = "battleStatus_green_3_S";
		}else if(i==12)
		{
			spriteName = "battleStatus_pow_S";
		}else if(i==13)
		{
			spriteName = "battleStatus_hp_S";
		}
		
		return spriteName;
	}
	
}
