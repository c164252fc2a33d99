/// <summary>
/// 画面からメニューのチュートリアル (MenuTutorialController.RaiseEvent) に送るイベント
/// </summary>
public enum MenuTutorialEvent
{
	WHEN_BACK,
	OnStoryDidFinish = WHEN_BACK,	// the story screen raises it; the story stage waits for WHEN_BACK
	OnPartyMainScreenDidInitialize,
	OnPartyFortifyScreenDidInitialize,
	OnDungeonSelectionScreenDidInitialize,
	OnQuestSelectionScreenDidInitialize,
	OnHelperSelectionScreenDidInitialize,
	OnQuestConfirmationScreenDidInitialize,
}
