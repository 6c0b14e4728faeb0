/*
 * Checks, for a WeChat JSAPI order payment, whether the signed-in user has a login-provider record
 * carrying an OpenId, using a left join of users to provider keys. Every path, including a logged
 * exception, returns a newly created, unfilled payment response.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.Guids;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {



        public async Task<OrderPayResponseDto> AddOrder_WeChatJsapiAsync(
            Guid orderId,
            Site.Application.ApplicationClients applicationClient,
            string orderNo,
            decimal totalPayMoney, string synopsis, string name)
        {
            // Created before the try so the catch path can still return it.
            var result = new Shop.Dto.OrderPayResponseDto();

            try
            {
                var qy = await _usersRepository.GetQueryableAsync().ConfigureAwait(false);
                var userLoginKeysQuery = await _userLoginsProviderKeysRepository.GetQueryableAsync().ConfigureAwait(false);
                // The left join keeps users without any provider key, giving them a null key.
                var l = from user in qy
                        join userLoginProviders in userLoginKeysQuery on user.Id equals userLoginProviders.UserId into ul
                        from ulm in ul.DefaultIfEmpty()
                        select new
                        {
                            userLoginKey = ulm,
                            User = user
                        };

                // With no signed-in user or no matching row, this yields null; with several keys,
                // only the first row's key is used.
                var userLoginKey = l.Where(x => x.User.Id == CurrentUser.Id).FirstOrDefault()?.userLoginKey;
                if (userLoginKey is null || userLoginKey.OpenId.IsNullOrEmpty())
                {
                    //非微信平台
                    return result;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown.
                _logger.LogError(e, "添加订单后微信下单异常！");
            }

            return result;
        }








    }
}
