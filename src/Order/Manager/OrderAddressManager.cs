/*
 * Builds OrderAddresses rows either by copying a saved user address or from loose fields, and
 * rewrites the address fields of an existing row. Both CreateAsync overloads go through
 * UpdateAsync, so all field copying happens in one place. Only the user-address overload reads
 * from storage, and nothing here saves.
 */
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and changes the delivery addresses of orders; the caller saves them through IOrderAddressesRepository.
/// </summary>
public class OrderAddressManager : DomainService
{
    private readonly IUserAddressesRepository _userAddressesRepository;

    public OrderAddressManager(IUserAddressesRepository userAddressesRepository)
    {
        _userAddressesRepository = userAddressesRepository;
    }

    /// <summary>
    /// Copies the user's address onto an order or an after-sale case (ownerId), marked with what it is for.
    /// </summary>
    public async Task<OrderAddresses> CreateAsync(string siteCode, Guid userAddressesId, Guid ownerId, SaleStatus saleStatus, Guid userId)
    {
        // The filter needs Id, UserId and SiteCode to match together, so an address id that
        // belongs to another user or site finds nothing. In that case the repository's GetAsync
        // throws rather than returning null.
        var userAddress = await _userAddressesRepository.GetAsync(x => x.Id == userAddressesId && x.UserId == userId && x.SiteCode == siteCode);
        var orderAddress = await CreateAsync(ownerId, userAddress.UserName, userAddress.Address, userAddress.Mobile, userAddress.ProvinceId, userAddress.CityId,
            userAddress.CountyId, userAddress.ProvinceName, userAddress.CityName, userAddress.CountyName);
        // SaleStatus is set only on this path, so the loose-field overload leaves it at its
        // default.
        orderAddress.SaleStatus = saleStatus;
        return orderAddress;
    }

    public async Task<OrderAddresses> CreateAsync(Guid orderId, string userName, string address, string mobile, int provinceId, int cityId, int countyId,
        string provinceName, string cityName, string countyName)
    {
        // Only the owner id is set here, and UpdateAsync then fills every address field.
        var orderAddress = new OrderAddresses { OrderId = orderId };
        await UpdateAsync(orderAddress, userName, address, mobile, provinceId, cityId, countyId, provinceName, cityName, countyName);
        return orderAddress;
    }

    /// <summary>
    /// Overwrites all nine fields, even with null or empty values, so a partial change must pass
    /// the current values back in.
    /// </summary>
    public Task UpdateAsync(OrderAddresses orderAddress, string userName, string address, string mobile, int provinceId, int cityId, int countyId,
        string provinceName, string cityName, string countyName)
    {
        orderAddress.UserName = userName;
        orderAddress.Address = address;
        orderAddress.Mobile = mobile;
        orderAddress.ProvinceId = provinceId;
        orderAddress.CityId = cityId;
        orderAddress.CountyId = countyId;
        orderAddress.ProvinceName = provinceName;
        orderAddress.CityName = cityName;
        orderAddress.CountyName = countyName;
        return Task.CompletedTask;
    }
}
