/*
 * Holds string constants for withdrawal failures and for a busy network. Each value is its name
 * with the prefix "XTime:", and that value, not the C# name, is what reaches callers. The strings
 * are compile-time constants, so every assembly that uses one embeds the value and must be rebuilt
 * when a value changes.
 */
namespace QuaviNia.XTime.Common.Error;

/// <summary>
/// Error codes that services give callers as the message of a UserFriendlyException.
/// </summary>
public static class XTimeErrorCodes
{
    public const string UserWithdrawalUserIsEmpty = "XTime:UserWithdrawalUserIsEmpty";
    public const string UserWithdrawalUserWalletIsEmpty = "XTime:UserWithdrawalUserWalletIsEmpty";
    public const string UserWithdrawalInsufficientBalance = "XTime:UserWithdrawalInsufficientBalance";
    public const string UserWithdrawalIsEmpty = "XTime:UserWithdrawalIsEmpty";
    public const string UserWithdrawalCodeDoesNotMatch = "XTime:UserWithdrawalCodeDoesNotMatch";
    public const string UserWithdrawalPaymentIsEmpty = "XTime:UserWithdrawalPaymentIsEmpty";
    public const string UserWithdrawalStepIsEmpty = "XTime:UserWithdrawalStepIsEmpty";
    public const string NetworkBusyPleaseTryAgainLater = "XTime:NetworkBusyPleaseTryAgainLater";
}
