/// <summary>
/// FiveRocksのWaiting/Resume画面に表示する情報を持つデータクラス
/// ソーシャルPJや仕様関連の都合により複雑化する可能性があるので注意！
/// </summary>
public class FiveRocksContentData
{
	/// <summary>
	/// Moves from READY to LOADING, then to LOAD_COMPLETE or FINISH; only the State setter can move
	/// it back.
	/// </summary>
	private ContentState contentState;
	
	public ContentState State
	{
		get { return contentState;}
		set { contentState = value;}
	}
	
	private ShowType showType;
	
	public ShowType ContentShowType
	{
		get {return showType;}
	}
	
	private string placement;
	
	public FiveRocksContentData(string placement_name)
	{
		contentState = ContentState.READY;
		placement = placement_name;
	}
	
	/// <summary>
	/// Requests content only from READY and only when the tutorial is off; otherwise the call is
	/// ignored.
	/// </summary>
	public void RequestCampain(ShowType show_type)
	{
		if (contentState != ContentState.READY)
			return;

		if (MenuController.IsTutorialEnabled)
		return;
		
		showType = show_type;
		FiveRocksUnity.FiveRocks.RequestPlacementContent (placement);
		contentState = ContentState.LOADING;
	}
	
	public void LoadCompleteCampain()
	{
		// AUTO, and any other value, shows the content at once; MANUAL waits in LOAD_COMPLETE for
		// a later ShowCampain.
		switch (showType)
		{
		case ShowType.AUTO:
			ShowCampain ();
			break;
		case ShowType.MANUAL:
			contentState = ContentState.LOAD_COMPLETE;
			break;
		default:
			ShowCampain ();
			break;
		}
	}
	
	/// <summary>
	/// Shows the placement whatever the current state is, then marks the content FINISH.
	/// </summary>
	public void ShowCampain()
	{
		FiveRocksUnity.FiveRocks.ShowPlacementContent (placement);
		contentState = ContentState.FINISH;
	}
	
	
	public enum ContentState
	{
		READY,	//何もしていない初期状態
		LOADING,	//コンテンツ情報をリクエスト中
		LOAD_COMPLETE,	//タイミングが来ないと表示できない状態
		FINISH,	//表示完了
		NO_REGIST_FINISH	//FiveRocksのコンテンツ情報取得の制限で取得できない
	}
	
	
	public enum ShowType
	{
		AUTO,
		MANUAL
	}
}
