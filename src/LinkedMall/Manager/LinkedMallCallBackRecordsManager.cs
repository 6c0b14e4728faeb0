/*
 * Turns one mall callback into a LinkedMallCallBackRecords entity, copying the identifiers and the
 * raw content with no lookup or validation, and does no I/O.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes callback records; the caller saves them through ILinkedMallCallBackRecordsRepository.
/// </summary>
public class LinkedMallCallBackRecordsManager : DomainService
{
    /// <summary>
    /// All ten arguments are copied as given, nulls included; no Id is assigned here, and the Task
    /// wraps an object that is already built.
    /// </summary>
    public Task<LinkedMallCallBackRecords> CreateAsync(string requestId, string distributorId, string distributionMallId, string lmItemId, long itemId,
        string distributionTradeId, string mainDistributionOrderId, string subDistributionOrderId, CallBackType type, string content) =>
        Task.FromResult(new LinkedMallCallBackRecords
        {
            RequestId = requestId,
            DistributorId = distributorId,
            DistributionMallId = distributionMallId,
            LmItemId = lmItemId,
            ItemId = itemId,
            DistributionTradeId = distributionTradeId,
            MainDistributionOrderId = mainDistributionOrderId,
            SubDistributionOrderId = subDistributionOrderId,
            Type = type,
            Content = content
        });
}
