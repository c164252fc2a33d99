/*
 * Builds a list menu from data. A subclass returns an array of Menu entries from
 * BuildMenuListData, and InitializeGrid stores it and sets the grid spacing. BuildCells then
 * creates one rowPrefab per entry, fills its title, explanation and icon, wires the Background
 * button and yields the cell. Menu holds the data for one row: i18n keys and parameters, an
 * optional sprite, user data and balloon kinds, plus the row transform and button once the row
 * exists. Every frame, Update passes each row to UpdateBallon, which subclasses can override.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public abstract class StandardListMenuScreen : SimpleListMenuScreen
{
  //----------------------------------------------------------------------------
  //----------------------------------------------------------------------------
  //----------------------------------------------------------------------------
  //----------------------------------------------------------------------------
  //----------------------------------------------------------------------------
  public class Menu
  {
    //--------------------------------------------------------------------------
    public delegate void OnDidCreateHandler(GameObject go);

    //--------------------------------------------------------------------------
    public event OnDidCreateHandler OnDidCreate;

//--------------------------------------------------------------------------
    public SimpleListMenuScreen.OnPressHandler onPressHandler;

    // 行のタイトルのI18nキー 
    public string titleI18nKey;

    // 行のタイトルの補完パラメータ
    public object[] titleI18nParameters;

    // 行の補足説明のI18nキー 
    public string explanationI18nKey;

    // 行の補足説明の補完パラメータ
    public object[] explanationI18nParameters;

    // アイコン
    public string spriteName;

    // ボタン
    public SimpleButton button;

    // ユーザーデータとして持たせるオブジェクト
    public object data;

    // 吹き出しの表示処理する位置
    protected BalloonManager.BalloonPlaceKind placeKind;
    public BalloonManager.BalloonPlaceKind PlaceKind { get { return placeKind; } }

    // 吹き出しの表示処理するインデックス
    protected BalloonManager.BalloonIndexKind indexKind;
    public BalloonManager.BalloonIndexKind IndexKind { get { return indexKind; } }

    // 吹き出し
    protected BalloonManager.Balloon balloon;
    public BalloonManager.Balloon Balloon
    {
      get
      {
        return balloon;
      }
      set
      {
        balloon = value;
      }
    }

    // 行のTransform
    protected Transform rowTransform;
    /// <summary>
    /// Stays null until BuildCells creates the row for this entry.
    /// </summary>
    public Transform RowTransform
    {
      get
      {
        return rowTransform;
      }
      set
      {
        rowTransform = value;
      }
    }

    //--------------------------------------------------------------------------
    public Menu(SimpleListMenuScreen.OnPressHandler onPressHandler,
            string titleI18nKey,
            object[] titleI18nParameters = null,
            string explanationI18nKey = null,
            object[] explanationI18nParameters = null,
            string spriteName = null,
            object data = null,
            OnDidCreateHandler OnDidCreate = null,
            BalloonManager.BalloonPlaceKind i_placeKind = BalloonManager.BalloonPlaceKind.Invalid,
            BalloonManager.BalloonIndexKind i_indexkind = BalloonManager.BalloonIndexKind.Invalid)
    {
      // Only the press handler and the title key are required; both balloon kinds default to
      // Invalid.
      this.onPressHandler = onPressHandler;
      this.titleI18nKey = titleI18nKey;
      this.titleI18nParameters = titleI18nParameters;
      this.explanationI18nKey = explanationI18nKey;
      this.explanationI18nParameters = explanationI18nParameters;
      this.spriteName = spriteName;
      this.data = data;

      this.placeKind = i_placeKind;
      this.indexKind = i_indexkind;

      if (OnDidCreate != null)
      {
        // The handler given here is added to the event; more can be added later, and all of them
        // run from OnCreate.
        this.OnDidCreate += OnDidCreate;
      }

      // 補足のキー指定なければタイトルのキーで折り返す
      if(this.explanationI18nKey == null)
      {
        // With no explanation key, the row reuses the title key and its parameters under the
        // explanation prefix: a title key of settings gives menu.screen.explanation.settings.
        this.explanationI18nKey = titleI18nKey;
        this.explanationI18nParameters = titleI18nParameters;
      }
    }

    //--------------------------------------------------------------------------
    public void OnCreate(GameObject go)
    {
      if (OnDidCreate != null)
      {
        OnDidCreate(go);
      }
    }
  }

  //--------------------------------------------------------------------------
  //--------------------------------------------------------------------------
  //--------------------------------------------------------------------------
  //--------------------------------------------------------------------------
  public GameObject rowPrefab;

  //--------------------------------------------------------------------------
  protected virtual string ListKey { get { return "menu"; } }

  //--------------------------------------------------------------------------
  protected Menu[] _menus;
  public Menu[] Menus { get { return _menus; } }


  /// <summary>
  /// Called from InitializeGrid; the returned array sets the rows in order and must not be null,
  /// since its Length is read right away.
  /// </summary>
  protected abstract Menu[] BuildMenuListData();


  //----------------------------------------------------------------------------
  private void Update()
  {
    // Rows whose cell has not been built yet have a null RowTransform, and overrides of
    // UpdateBallon receive that value as it is.
    foreach (Menu menu in Menus)
    {
      UpdateBallon(menu.RowTransform, menu);
    }
  }


  //----------------------------------------------------------------------------
  protected override void InitializeGrid()
  {
    // _menus is assigned before base.InitializeGrid runs, because BuildCells and Update both read
    // it.
    _menus = BuildMenuListData();// 継承側のフィールドの値をここで生成。継承側の「アプリケーション依存」のViewModel的なものを使う操作
    _grid.side = UISimpleGrid.Side.Center;
    // Integer division: 4 rows give Clamp(3,1,5)=3, and 160/3=53 minus 15 is 38 px. One row gives
    // 160-15=145, and six or more rows cap at 160/5-15=17.
    float ySpace = Mathf.RoundToInt(160 / Mathf.Clamp(_menus.Length - 1, 1, 5) - 15);
    _grid.padding = new Vector2(0f, ySpace);
    base.InitializeGrid();
  }

  //----------------------------------------------------------------------------
  protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
  {
    // This is an iterator, so a row is created only when the caller enumerates to it, and all of
    // that row's setup finishes before its cell is yielded.
    Transform prefabTrans = rowPrefab.transform;
    foreach(Menu menu in _menus)// 継承側のフィールドの値をここでViewに反映
    {

      //--------------------------------------------------
      GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
      UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
      Transform trans = go.transform;

      // RowTransform is stored before the update calls, so their overrides and later UpdateBallon
      // calls can reach the row.
      menu.RowTransform = trans;
      UpdateTitle(trans, menu);
      UpdateExplanation(trans, menu);
      UpdateIcon(trans, menu);

      // Button configuration.
      SimpleButton button = trans.Find("Background").GetComponent<SimpleButton>();
      menu.button = button;

      // ButtonにDataを与えるのは基本こちらに任せる
      // 変更があるときは　Menu側でデータ整形を行うか受け取り側の実装を変える
      // ここでの処理としてはデータ持ってくるパイプ役なので、きちんと内容（オブジェクト以外に型変換とか）は中でやる
      button.Data = menu.data;

      // A row without a handler gets no press action.
      if (menu.onPressHandler != null)
      {
        UpdateAction(button, menu.onPressHandler);
      }

      // OnCreate runs last, after the text, icon, button and data are set, so its handlers see a
      // finished row.
      menu.OnCreate(go);
      
      //--------------------------------------------------
      yield return cell;
    }
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateTitle(Transform trans, Menu menu)
  {
    UpdateTitle(trans, menu.titleI18nKey, menu.titleI18nParameters);
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateTitle(Transform trans, string key, object[] prms)
  {
    I18n.LocalizableBase lab = trans.Find("Title").GetComponent<I18n.LocalizableBase>();
    // Keys are namespaced by ListKey: a title key of settings with the default ListKey becomes
    // menu.screen.title.settings, and subclasses change the prefix by overriding ListKey.
    lab.I18nKey = this.ListKey + ".screen.title." + key;
    lab.I18nParameters = prms;
    lab.UpdateTranslation();
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateExplanation(Transform trans, Menu menu)
  {
    UpdateExplanation(trans, menu.explanationI18nKey, menu.explanationI18nParameters);
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateExplanation(Transform trans, string key, object[] prms)
  {
    I18n.LocalizableBase lab = trans.Find("Explanation").GetComponent<I18n.LocalizableBase>();
    lab.I18nKey = this.ListKey + ".screen.explanation." + key;
    lab.I18nParameters = prms;
    lab.UpdateTranslation();
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateIcon(Transform trans, Menu menu)
  {
    UpdateIcon(trans, menu.spriteName);
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateIcon(Transform trans, string spriteName)
  {
    UISprite icon = trans.Find("Icon").GetComponent<UISprite>();
    // A null or empty sprite name removes the icon and moves the title and explanation to fixed x
    // offsets of 25 and 30 px.
    if (string.IsNullOrEmpty(spriteName)) {
      // Dismiss
      Destroy(icon.gameObject);

      UIAnchorEx title = trans.Find("Title").GetComponent<UIAnchorEx>();
      UIAnchorEx explanation = trans.Find("Explanation").GetComponent<UIAnchorEx>();
      title.pixelOffset.x = 25f;
      explanation.pixelOffset.x = 30f;
      return;
    }
    icon.spriteName = spriteName;
    // After the name changes, NGUI resizes the sprite to its source pixel size.
    icon.MakePixelPerfect();
  }

  //----------------------------------------------------------------------------
  protected virtual void UpdateBallon(Transform trans, Menu menu)
  {}

}// class StandardListMenuScreen
