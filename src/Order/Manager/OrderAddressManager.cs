using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and changes the delivery addresses of orders; the caller saves them through IOrderAddressesRepository.
/// </summary>
public class OrderAddressManager : DomainService
{
    public async Task<OrderAddresses> CreateAsync(Guid orderId, string userName, string address, string mobile, int provinceId, int cityId, int countyId,
        string provinceName, string cityName, string countyName)
    {
        var orderAddress = new OrderAddresses { OrderId = orderId };
        await UpdateAsync(orderAddress, userName, address, mobile, provinceId, cityId, countyId, provinceName, cityName, countyName);
        return orderAddress;
    }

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
