using System.ComponentModel;

namespace QuaviNia.XTime.Shop.Marketing.Enum;

/// <summary>
/// Where a card exchange entry stands: entered and not taken up yet, or taken up (the card in effect).
/// </summary>
public enum EquityCardExchangeStatus
{
    [Description("未兑换")]
    UnEnable = 1,

    [Description("生效中")]
    Enabled = 2
}
