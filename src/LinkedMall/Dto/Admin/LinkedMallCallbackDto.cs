using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.LinkedMall.Dto.Admin;

// The callbacks' property names are the mall's field names: they are the keys of the signed text, and dates and
// amounts stay text so that they are signed as they came.

/// <summary>
/// The reply to a mall callback: SUCCESS or FAIL.
/// </summary>
public class DistributionResponseDto
{
    public string requestId { get; set; }

    public string code { get; set; }
}

/// <summary>
/// The mall's news of a purchase trade: its state, why it failed, and its main and sub orders as JSON.
/// </summary>
public class SyncDistributionStatusRequestDto
{
    public string requestId { get; set; }

    public string distributorId { get; set; }

    public string distributionTradeId { get; set; }

    public string distributionOutTradeId { get; set; }

    public string distributionTradeStatus { get; set; }

    public string failReason { get; set; }

    /// <summary>JSON of a list of MainDistributionOrderInfo.</summary>
    public string subDistributionOrderInfoList { get; set; }

    public string signature { get; set; }

    public string signatureMethod { get; set; }
}

public class MainDistributionOrderInfo
{
    public string mainDistributionOrderId { get; set; }

    public string logisticsStatus { get; set; }

    /// <summary>In cents.</summary>
    public long? orderAmount { get; set; }

    public string orderStatus { get; set; }

    public string createDate { get; set; }

    public List<SubDistributionOrderInfo> subOrderList { get; set; }
}

public class SubDistributionOrderInfo
{
    public string subDistributionOrderId { get; set; }

    public string itemId { get; set; }

    public string itemPic { get; set; }

    public string itemTitle { get; set; }

    public int? number { get; set; }

    public string skuId { get; set; }

    public string skuName { get; set; }

    public string orderStatus { get; set; }

    public string logisticsStatus { get; set; }

    public List<ItemPriceInfo> itemPriceList { get; set; }
}

public class ItemPriceInfo
{
    public string fundAmountMoney { get; set; }
}

/// <summary>
/// The mall's news of a main order's state (mainFlag "1") or of one sub-order's.
/// </summary>
public class SyncDistributionOrderInfoRequestDto
{
    public string requestId { get; set; }

    public string distributorId { get; set; }

    public string mainDistributionOrderId { get; set; }

    public string subDistributionOrderId { get; set; }

    public string mainFlag { get; set; }

    public string orderStatus { get; set; }

    public string signature { get; set; }

    public string signatureMethod { get; set; }
}

/// <summary>
/// The mall's news of a sub-order's parcel.
/// </summary>
public class SyncDistributionLogisticsInfoRequestDto
{
    public string requestId { get; set; }

    public string distributorId { get; set; }

    public string mainDistributionOrderId { get; set; }

    public string subDistributionOrderId { get; set; }

    public string logisticsStatus { get; set; }

    public string mailNo { get; set; }

    public string logisticsCompanyName { get; set; }

    public string companyCode { get; set; }

    public string modifiedTime { get; set; }

    public string signature { get; set; }

    public string signatureMethod { get; set; }
}

/// <summary>
/// The mall's news of a refund dispute.
/// </summary>
public class SyncDistributionRefundInfoRequestDto
{
    public string requestId { get; set; }

    public string distributorId { get; set; }

    public string mainDistributionOrderId { get; set; }

    public string subDistributionOrderId { get; set; }

    public string disputeId { get; set; }

    public string payOrderId { get; set; }

    public string gmtCreate { get; set; }

    public string refundFee { get; set; }

    public string previousRefundFee { get; set; }

    public string goodsFee { get; set; }

    public string postFee { get; set; }

    public string messageType { get; set; }

    public string refuseReasonId { get; set; }

    public string refuseReasonText { get; set; }

    public string returnGoodsLogistics { get; set; }

    public string signature { get; set; }

    public string signatureMethod { get; set; }
}

/// <summary>
/// The mall's news of a change to a catalogue item; extInfo is JSON whose shape follows noticeType.
/// </summary>
public class DistributionItemChangeNotifyRequestDto
{
    public string requestId { get; set; }

    public string lmItemId { get; set; }

    public long? itemId { get; set; }

    public string noticeType { get; set; }

    public string extInfo { get; set; }

    public string signature { get; set; }

    public string signatureMethod { get; set; }
}

/// <summary>extInfo of ITEM_UP_SHELF, ITEM_DOWN_SHELF and REMOVE_ITEM.</summary>
public class NoticeType_Item
{
    public long skuId { get; set; }
}

/// <summary>extInfo of MODIFY_PRICE.</summary>
public class NoticeType_MODIFY_PRICE
{
    public long skuId { get; set; }

    public long newPriceCent { get; set; }
}

/// <summary>extInfo of EDIT_ITEM.</summary>
public class NoticeType_EDIT_ITEM
{
    public List<string> images { get; set; }

    public string title { get; set; }

    public string descOption { get; set; }
}

/// <summary>An entry of CHANGE_SKU_TITLE's extInfo list.</summary>
public class NoticeType_CHANGE_SKU_TITLE
{
    public long skuId { get; set; }

    public string skuTitle { get; set; }
}

/// <summary>An entry of CHANGE_SKU_IMAGE's extInfo list.</summary>
public class NoticeType_CHANGE_SKU_IMAGE
{
    public long skuId { get; set; }

    public string skuPicUrl { get; set; }
}

/// <summary>
/// A page of the mall's bill lines, by bill period (yyyyMM) and bill id.
/// </summary>
public class DistributionBillDetailRequestDto : PagedRequestDto
{
    public string BillPeriod { get; set; }

    public string BillId { get; set; }
}
