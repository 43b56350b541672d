using UnityEngine;

/// <summary>
/// The ruby balance. Nothing in the game adds to it: rubies come from the shop, whose billing is
/// not part of this game.
/// </summary>
public static class CurrencyController
{
    public const string BALANCE_KEY = "ruby_balance";

    public static int GetBalance()
    {
        return PlayerPrefs.GetInt(BALANCE_KEY, 0);
    }

    public static void DebitBalance(int value)
    {
        PlayerPrefs.SetInt(BALANCE_KEY, GetBalance() - value);
    }
}
