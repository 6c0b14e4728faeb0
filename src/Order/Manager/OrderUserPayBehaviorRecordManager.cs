/*
 * Builds and edits buyer pay-behavior records in memory only. Every method finishes synchronously
 * and returns a completed task, and nothing is saved here.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and changes the records of payments buyers start; the caller saves them through
/// IOrderUserPayBehaviorRecordRepository.
/// </summary>
public class OrderUserPayBehaviorRecordManager : DomainService
{
    /// <summary>
    /// LastModifyTime is stamped with local server time at creation. SetStatus leaves it alone, so
    /// a caller that wants it current after a status change also calls SetLastModifyTime.
    /// </summary>
    public Task<OrderUserPayBehaviorRecord> CreateAsync(Guid userId, string businessNo, string outTradeNumber, PaymentStatus status) =>
        Task.FromResult(new OrderUserPayBehaviorRecord { UserId = userId, BusinessNo = businessNo, OutTradeNumber = outTradeNumber, Status = status, LastModifyTime = DateTime.Now });

    public Task SetStatus(OrderUserPayBehaviorRecord record, PaymentStatus status)
    {
        record.Status = status;
        return Task.CompletedTask;
    }

    public Task SetLastModifyTime(OrderUserPayBehaviorRecord record, DateTime lastModifyTime)
    {
        record.LastModifyTime = lastModifyTime;
        return Task.CompletedTask;
    }
}
