/*
 * Builds new UserAddresses and overwrites their fields in memory. Nothing here reads or saves the
 * repository, and every method finishes its work before it returns its task. Create and update
 * share one field setter, so both write the same ten members. Site code and owner are set only at
 * creation, so no method here can move an address to another user.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// Makes and changes user addresses in memory; the caller saves them through IUserAddressesRepository.
/// </summary>
public class UserAddressesManager : DomainService
{
    public Task<UserAddresses> CreateAsync(Guid id, string siteCode, Guid userId, int provinceId, string provinceName, int cityId, string cityName, int countyId, string countyName, string address, string userName, string mobile, bool isDefault)
    {
        var userAddresses = new UserAddresses(id)
        {
            SiteCode = siteCode,
            UserId = userId
        };
        SetFields(userAddresses, provinceId, provinceName, cityId, cityName, countyId, countyName, address, userName, mobile, isDefault);
        return Task.FromResult(userAddresses);
    }

    /// <summary>
    /// Overwrites every region, contact and default field, so a caller changing one field must pass
    /// the current values of all the rest.
    /// </summary>
    public Task UpdateAsync(UserAddresses userAddresses, int provinceId, string provinceName, int cityId, string cityName, int countyId, string countyName, string address, string userName, string mobile, bool isDefault)
    {
        SetFields(userAddresses, provinceId, provinceName, cityId, cityName, countyId, countyName, address, userName, mobile, isDefault);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets the flag before returning: callers that clear the other addresses' default flag save them
    /// without awaiting this task.
    /// </summary>
    public Task UpdateIsDefaultAsync(UserAddresses userAddresses, bool isDefault)
    {
        userAddresses.IsDefault = isDefault;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Setting IsDefault here touches only this address; another address already marked as default
    /// keeps its flag unless the caller clears it.
    /// </summary>
    private static void SetFields(UserAddresses userAddresses, int provinceId, string provinceName, int cityId, string cityName, int countyId, string countyName, string address, string userName, string mobile, bool isDefault)
    {
        userAddresses.ProvinceId = provinceId;
        userAddresses.ProvinceName = provinceName;
        userAddresses.CityId = cityId;
        userAddresses.CityName = cityName;
        userAddresses.CountyId = countyId;
        userAddresses.CountyName = countyName;
        userAddresses.Address = address;
        userAddresses.UserName = userName;
        userAddresses.Mobile = mobile;
        userAddresses.IsDefault = isDefault;
    }
}
