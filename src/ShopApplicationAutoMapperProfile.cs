using AutoMapper;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;

namespace QuaviNia.XTime.Shop;

/// <summary>
/// The maps that the shop's app services ask ObjectMapper for.
/// </summary>
public class ShopApplicationAutoMapperProfile : Profile
{
    public ShopApplicationAutoMapperProfile()
    {
        CreateMap<UserInvoiceTitles, UserInvoiceTitlesResponseDto>();
        CreateMap<UserInvoiceTitles, UserInvoiceTitlesPageResponseDto>();
        CreateMap<UserPoints, GetUserPointResponseDto>();
    }
}
