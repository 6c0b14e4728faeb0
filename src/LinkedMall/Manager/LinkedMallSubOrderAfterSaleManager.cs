/*
 * Builds and updates LinkedMallSubOrderAfterSale entities in memory through four update steps,
 * each writing its own group of fields: the refund-init options, the shopper's application, the
 * mall's refund callback and the mall's refund query. CreateAsync fills the order ids and then
 * reuses the init step. The steps differ on empty input: the application step keeps old values for
 * null, while the others overwrite with whatever they get. Only the query step converts money.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes and changes the refund cases of mall sub-orders; the caller saves them through
/// ILinkedMallSubOrderAfterSaleRepository. Mall fees come in cents and are kept in yuan.
/// </summary>
public class LinkedMallSubOrderAfterSaleManager : DomainService
{
    public async Task<LinkedMallSubOrderAfterSale> CreateAsync(string siteCode, string channelCode, string mainDistributionOrderId, string subDistributionOrderId,
        BizClaimType bizClaimType, SubOrderGoodsStatus goodsStatus, bool? mainOrderRefund, decimal minRefundFee, decimal maxRefundFee, string reasonList)
    {
        // These four ids are set only here; none of the update steps touches them.
        var afterSale = new LinkedMallSubOrderAfterSale
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            MainDistributionOrderId = mainDistributionOrderId,
            SubDistributionOrderId = subDistributionOrderId
        };
        // Reusing the init step means a first init and a repeated one on an existing case set
        // exactly the same fields.
        await UpdateInitApplyRefund(afterSale, bizClaimType, goodsStatus, mainOrderRefund, minRefundFee, maxRefundFee, reasonList);
        return afterSale;
    }

    /// <summary>
    /// Writes all six fields unconditionally, so a null mainOrderRefund clears an earlier value.
    /// </summary>
    public Task UpdateInitApplyRefund(LinkedMallSubOrderAfterSale afterSale, BizClaimType bizClaimType, SubOrderGoodsStatus goodsStatus, bool? mainOrderRefund,
        decimal minRefundFee, decimal maxRefundFee, string reasonList)
    {
        afterSale.BizClaimType = bizClaimType;
        afterSale.GoodsStatus = goodsStatus;
        afterSale.MainOrderRefund = mainOrderRefund;
        afterSale.MinRefundFee = minRefundFee;
        afterSale.MaxRefundFee = maxRefundFee;
        afterSale.ReasonList = reasonList;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Records a refund applied for or cancelled at the mall. A null value, or an empty text, keeps what the
    /// case holds, so a cancel does not wipe the dispute id or the after-sale case it belongs to.
    /// </summary>
    public Task UpdateApplyRefund(LinkedMallSubOrderAfterSale afterSale, decimal? applyRefundFee, int? applyRefundCount, long? applyReasonTextId,
        string leaveMessage, string leavePictureLists, int? disputeStatus, int? disputeType, long? disputeId, Guid? afterSaleOrderId)
    {
        // Only null keeps the old value: with ApplyRefundFee 12.50 held, null leaves 12.50, while
        // 0 replaces it with 0.
        afterSale.ApplyRefundFee = applyRefundFee ?? afterSale.ApplyRefundFee;
        afterSale.ApplyRefundCount = applyRefundCount ?? afterSale.ApplyRefundCount;
        afterSale.ApplyReasonTextId = applyReasonTextId ?? afterSale.ApplyReasonTextId;
        // Empty text counts as absent here, so text cannot be set back to empty through this
        // method.
        afterSale.LeaveMessage = string.IsNullOrEmpty(leaveMessage) ? afterSale.LeaveMessage : leaveMessage;
        afterSale.LeavePictureLists = string.IsNullOrEmpty(leavePictureLists) ? afterSale.LeavePictureLists : leavePictureLists;
        // The int is cast without a check against DisputeStatus' named values, so any number is
        // stored.
        afterSale.DisputeStatus = disputeStatus.HasValue ? (DisputeStatus)disputeStatus.Value : afterSale.DisputeStatus;
        afterSale.DisputeType = disputeType ?? afterSale.DisputeType;
        afterSale.DisputeId = disputeId ?? afterSale.DisputeId;
        afterSale.AfterSaleOrderId = afterSaleOrderId ?? afterSale.AfterSaleOrderId;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps what the mall's refund callback said, as it said it.
    /// </summary>
    public Task UpdateSyncDistributionRefundInfo(LinkedMallSubOrderAfterSale afterSale, string payOrderId, string gmtCreate, string refundFee,
        string previousRefundFee, string goodsFee, string postFee, string messageType, string refuseReasonId, string refuseReasonText, string returnGoodsLogistics)
    {
        // Every argument overwrites, nulls included, so each callback fully replaces the previous
        // callback's values; the fees stay strings.
        afterSale.PayOrderId = payOrderId;
        afterSale.GmtCreate = gmtCreate;
        // The callback's refund fee goes to NoticeRefundFee, leaving RefundFee to
        // UpdateQueryRefund.
        afterSale.NoticeRefundFee = refundFee;
        afterSale.PreviousRefundFee = previousRefundFee;
        afterSale.GoodsFee = goodsFee;
        afterSale.PostFee = postFee;
        afterSale.MessageType = messageType;
        afterSale.RefuseReasonId = refuseReasonId;
        afterSale.RefuseReasonText = refuseReasonText;
        afterSale.ReturnGoodsLogistics = returnGoodsLogistics;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Keeps the mall's refund detail; its dispute state replaces the case's.
    /// </summary>
    public Task UpdateQueryRefund(LinkedMallSubOrderAfterSale afterSale, int? disputeStatus, int? disputeType, int? orderLogisticsStatus,
        int? returnGoodLogisticsStatus, string sellerRefuseReason, long? refundFee, long? realRefundFee, string disputeDesc, string sellerAgreeMsg,
        string sellerRefuseAgreementMessage, string disputeCreateTime, string disputeEndTime, string refunderAddress, string refunderName,
        string refunderTel, string refunderZipCode)
    {
        // Unlike UpdateApplyRefund, null clears the field here, so a query answer with no dispute
        // state wipes the one recorded.
        afterSale.DisputeStatus = (DisputeStatus?)disputeStatus;
        afterSale.DisputeType = disputeType;
        afterSale.OrderLogisticsStatus = orderLogisticsStatus;
        afterSale.ReturnGoodLogisticsStatus = returnGoodLogisticsStatus;
        afterSale.SellerRefuseReason = sellerRefuseReason;
        // Worked through: 1999 gives 19.99 and 5 gives 0.05. Dividing a whole number by 100 leaves
        // at most two decimals, so the rounding never changes the value. Null stays null.
        afterSale.RefundFee = refundFee.HasValue ? Math.Round((decimal)refundFee.Value / 100, 2) : null;
        afterSale.RealRefundFee = realRefundFee.HasValue ? Math.Round((decimal)realRefundFee.Value / 100, 2) : null;
        afterSale.DisputeDesc = disputeDesc;
        afterSale.SellerAgreeMsg = sellerAgreeMsg;
        afterSale.SellerRefuseAgreementMessage = sellerRefuseAgreementMessage;
        afterSale.DisputeCreateTime = disputeCreateTime;
        afterSale.DisputeEndTime = disputeEndTime;
        afterSale.RefunderAddress = refunderAddress;
        afterSale.RefunderName = refunderName;
        afterSale.RefunderTel = refunderTel;
        afterSale.RefunderZipCode = refunderZipCode;
        return Task.CompletedTask;
    }
}
