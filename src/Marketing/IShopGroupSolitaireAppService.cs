/*
 * Declares the distributor's own group solitaire calls: page, create, read, update, delete and
 * publish, plus the distributor's info. The ShopDto alias keeps these types apart from the admin
 * DTOs of the same names. PubilcShopGroupSolitaireAsync takes a request body rather than an id.
 * DistributionUserInfoAsync takes no input, so the caller does not choose whose info it returns.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using ShopDto = QuaviNia.XTime.Shop.Shop.Dto;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// My group solitaires as a distributor (not published remotely).
/// </summary>
public interface IShopGroupSolitaireAppService : IApplicationService
{
    Task<PagedResultDto<ShopDto.GetShopGroupSolitairePageResponseDto>> GetShopGroupSolitairePageAsync(ShopDto.GetShopGroupSolitairePageRequestDto input);

    Task<ShopDto.CreateShopGroupSolitaireResponseDto> CreateShopGroupSolitaireAsync(ShopDto.CreateShopGroupSolitaireRequestDto input);

    Task<ShopDto.GetShopGroupSolitaireResponseDto> GetShopGroupSolitaireAsync(Guid id);

    Task<ShopDto.UpdateShopGroupSolitaireResponseDto> UpdateShopGroupSolitaireAsync(Guid id, ShopDto.UpdateShopGroupSolitaireRequestDto input);

    Task<ShopDto.DeleteShopGroupSolitaireResponseDto> DeleteShopGroupSolitaireAsync(Guid id);

    Task<ShopDto.PubilcShopGroupSolitaireResponseDto> PubilcShopGroupSolitaireAsync(ShopDto.PubilcShopGroupSolitaireRequestDto input);

    Task<ShopDto.DistributionUserInfoResponseDto> DistributionUserInfoAsync();
}
