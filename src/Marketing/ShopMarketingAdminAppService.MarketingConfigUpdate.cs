/*
 * Updates an existing marketing configuration by id: the manager applies the input fields, the
 * repository saves the returned entity, and the call reports success or logs and rethrows any
 * exception.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Marketing.Manager;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Enum;
using System.Linq.Expressions;
using Volo.Abp.Security.Claims;
using QuaviNia.XTime.Shop.Entity;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp;

namespace QuaviNia.XTime.Shop.Marketing;
public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
{
    /// <summary>
    /// 配置营销发布配置
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateMarketingConfigAsync(Guid id,ShopMarketingConfigUpdateDto input)
    {
        var response = new ShopMarketingConfigCreateUpdateResponseDto();
        try
        {
            // Model is passed as its ToString() text, and the manager returns the entity that the
            // next line saves.
            var res = await _marketingConfigManager.UpdateAsync(id, input.Name, input.Synopsis, input.ThumbImg,
                input.Code, input.Type, input.Model.ToString());
            await _marketingConfigRepository.UpdateAsync(res);
            response = new ShopMarketingConfigCreateUpdateResponseDto()
            {
                Result = true
            };
            // Result is true only when both awaits finished without throwing.
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "更新营销工具出现异常！");
            // Using a bare throw keeps the original stack trace, and the caller sees the exception
            // rather than a false Result.
            throw;
        }
    }
}
