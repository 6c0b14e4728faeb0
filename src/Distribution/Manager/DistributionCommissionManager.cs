/*
 * Applies a status change to a DistributionCommission and returns that same instance, never
 * touching a repository.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Changes distribution commissions; the caller saves.
/// </summary>
public class DistributionCommissionManager : DomainService
{
    public Task<DistributionCommission> UpdateStatusNoSaveAsync(DistributionCommission commission, ShopCommissionStatus status)
    {
        // Goes through the entity's SetStatus, not a property setter.
        commission.SetStatus(status);
        return Task.FromResult(commission);
    }
}
