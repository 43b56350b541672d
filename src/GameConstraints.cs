/*
 * Shared enums naming dialog kinds, reward and promotion types, and how a new dialog treats one
 * already showing.
 */
using UnityEngine;

public enum DialogType
{
    QuitGame, Pause, YesNo, Ok, StartLevel, EndLevel, Shop, InviteFriends, PromoteQuit, BuyMoves
}

public enum RewardType
{
    None, RemoveAds, Currency
}

public enum PromoteType
{
    QuitGame, Interstitial
}

public enum DialogShow
{
    DONT_SHOW_IF_OTHERS_SHOWING,
    REPLACE_CURRENT,
    STACK,
    SHOW_PREVIOUS,
    OVER_CURRENT
}
