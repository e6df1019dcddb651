// The lobby pages; LobbyController.currentPage names the open one and the back key closes it.
public enum PageType
{
	Main, Loading, Logo, Booster, Heartshop, Inbox, Jewelshop, Moneyshop, News, Pet, PlayerOfTheWeek,
	PopupNotEnoughHeart, Setting, Term, TopPopup, Tutorial, VipAddTel, Vipshop1, Vipshop2, Vipshop3, VipTelSuccess
}
