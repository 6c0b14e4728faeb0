using QuaviNia.XTime.Shop.Shop.Dto.Logistic;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// Parcel tracking as the admin's after-sale cases read it: a parcel asked of the courier service, or a stored
/// tracking answer, made into the parcel shown.
/// </summary>
public interface IShopOrderLogisticAdminAppService : IApplicationService
{
    Task<GetLogisticResponseDto> GetShopOrderLogistic(GetLogisticRequestDto input);

    Dto.Logistic.Logistic AnalysisLogistic(GetLogisticResponseDto logisticInfo);
}
