using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// Goods for the app's own code (not published remotely): a goods for editing, its introduction, stock changes.
/// </summary>
public interface IShopGoodsAppService : IApplicationService
{
    Task<GoodsDetailDto> GetAppGoodsFunctionAsync(Guid goodsId);

    Task<string> GetAppGoodsIntroduceFunctionAsync(Guid goodsId);

    Task StockAdjustmentAsync(GoodsStockAdjustmentRequestDto input);
}
