/*
 * Admin endpoints for marketing tool configurations. Create, update and delete each build a
 * response object, change the config through the manager and the repository, and set Result to
 * true; any exception is logged and rethrown, so callers only ever get a true Result or an
 * exception. The list and detail queries first normalize the site and channel codes on the input
 * DTO itself, then read from the repository and map the entities to response DTOs.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using RedLockNet;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Auditing;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;
using QuaviNia.BaoFu.Common.Extensions;
using QuaviNia.XTime.Shop.Channel.Manager;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Marketing.Helper;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Shop.Manager;
using QuaviNia.XTime.Shop.Shops.Manager;
using QuaviNia.XTime.Shop.Site.Manager;

namespace QuaviNia.XTime.Shop.Marketing;

[Authorize]
public partial class ShopMarketingAdminAppService : ApplicationService, IShopMarketingAdminAppService
{
   #region 营销工具

   /// <summary>
   /// 创建营销工具（目前只定义了新版）
   /// </summary>
   /// <returns></returns>
   public async Task<ShopMarketingConfigCreateUpdateResponseDto> CreateAsync(
       ShopMarketingConfigCreateDto input)
   {
      var responseDto = new ShopMarketingConfigCreateUpdateResponseDto();
      try
      {
         // The manager builds the entity from the input fields, and the next line inserts it
         // through the repository.
         var result = await _marketingConfigManager.CreateAsync(input.SiteCode, input.ChannelCode, input.Name,
             input.Synopsis, input.ThumbImg, input.Code, input.Type, input.Model);
         await _marketingConfigRepository.InsertAsync(result);
         // This runs only once the insert has finished, so a failed insert never returns a
         // response.
         responseDto.Result = true;
      }
      catch (Exception error)
      {
         _logger.LogError(error, "新增营销工具出现异常！");
         throw;
      }

      return responseDto;
   }

   /// <summary>
   /// 修改营销工具
   /// </summary>
   /// <returns></returns>
   public async Task<ShopMarketingConfigCreateUpdateResponseDto> UpdateAsync(
       ShopMarketingConfigUpdateDto input)
   {
      var responseDto = new ShopMarketingConfigCreateUpdateResponseDto();
      try
      {
         // The record is loaded by Id. ABP's GetAsync throws when no record matches, and that
         // exception is logged and rethrown below.
         var data = await _marketingConfigRepository.GetAsync(input.Id);
         data = await _marketingConfigManager.UpdateAsync(data, input.Name, input.Synopsis, input.ThumbImg,
             input.Code, input.Type, input.Model);
         // The entity the manager returns is written back, so this step cannot be skipped even
         // when the manager changes it in place.
         await _marketingConfigRepository.UpdateAsync(data);
         responseDto.Result = true;
      }
      catch (Exception error)
      {
         _logger.LogError(error, "修改营销工具出现异常！");
         throw error;
      }

      return responseDto;
   }

   /// <summary>
   /// 删除营销工具
   /// </summary>
   /// <returns></returns>
   public async Task<ShopMarketingConfigDeleteResponseDto> DeleteAsync(
       ShopMarketingConfigDeleteDto input)
   {
      var responseDto = new ShopMarketingConfigDeleteResponseDto();
      try
      {
         // Every Id in input.Ids is deleted in a single call.
         await _marketingConfigRepository.DeleteAsync(input.Ids);
         responseDto.Result = true;
      }
      catch (Exception error)
      {
         _logger.LogError(error, "修改营销工具出现异常！");
         throw error;
      }

      return responseDto;
   }
   #endregion

   /// <summary>
   /// 营销信息列表
   /// </summary>
   /// <param name="input"></param>
   /// <returns></returns>
   public async Task<PagedResultDto<ShopMarketingInfoListResponseDto>> GetShopMarketingInfoList(
       ShopMarketingInfoListRequestDto input)
   {
      // These defaults overwrite the caller's DTO rather than a copy.
      if (string.IsNullOrWhiteSpace(input.SiteCode))
      {
         input.SiteCode = Consts.TestSiteCode; // 默认给一个
      }

      if (string.IsNullOrWhiteSpace(input.ChannelCode))
      {
         // A blank channel falls back to "TMY". A non-blank value is looked up as an operator
         // code.
         input.ChannelCode = "TMY";
      }
      else
      {
         var channel = await _channelManager.GetByChannelOperatorCode(input.ChannelCode);
         if (channel != null)
         {
            // A found operator code is swapped for the channel's own ChannelCode. When no channel
            // matches, the input value is used unchanged as the channel code.
            input.ChannelCode = channel.ChannelCode;
         }
      }

      // Site and channel always filter the list. Name and Type are passed through for the
      // repository to use.
      var list = await _marketingConfigRepository.GetListAsync(input.SiteCode, input.ChannelCode, input.Name,
          input.Type);

      // Only Items is filled, so TotalCount keeps its default of 0 and the whole filtered list
      // comes back as one page.
      return new PagedResultDto<ShopMarketingInfoListResponseDto>
      {
         Items = ObjectMapper.Map<List<MarketingConfig>, List<ShopMarketingInfoListResponseDto>>(list)
      };
   }

   /// <summary>
   /// 营销信息详情
   /// </summary>
   /// <returns></returns>
   public async Task<ShopMarketingInfoListResponseDto> GetShopMarketingInfo(ShopMarketingInfoListRequestDto input)
   {
      // Same normalization as the list query.
      if (string.IsNullOrWhiteSpace(input.SiteCode))
      {
         input.SiteCode = Consts.TestSiteCode; // 默认给一个
      }

      if (string.IsNullOrWhiteSpace(input.ChannelCode))
      {
         input.ChannelCode = "TMY";
      }
      else
      {
         var channel = await _channelManager.GetByChannelOperatorCode(input.ChannelCode);
         if (channel != null)
         {
            input.ChannelCode = channel.ChannelCode;
         }
      }

      // The record is selected by input.Id alone. The normalized site and channel codes are not
      // passed to this lookup.
      return ObjectMapper.Map<MarketingConfig, ShopMarketingInfoListResponseDto>(
          await _marketingConfigRepository.GetByIdAsync(input.Id));
   }
}
