/// <summary>
/// 画面からメニューのチュートリアル (MenuTutorialController.RaiseEvent) に送るイベント
/// </summary>
public enum MenuTutorialEvent
{
	WHEN_BACK,
	OnStoryDidFinish,
	OnPartyMainScreenDidInitialize,
	OnPartyFortifyScreenDidInitialize,
	OnDungeonSelectionScreenDidInitialize,
	OnQuestSelectionScreenDidInitialize,
	OnHelperSelectionScreenDidInitialize,
	OnQuestConfirmationScreenDidInitialize,
}
