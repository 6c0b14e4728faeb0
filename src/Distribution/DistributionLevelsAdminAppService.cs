/*
 * Admin operations on distribution levels, scoped by site code. Paging checks that the site
 * exists, filters by site and an optional keyword, and orders by Sort from highest to lowest.
 * Create and update pass the fields to DistributionLevelsManager and serialize Config to a JSON
 * string. When the saved level is marked default, they clear the default flag on every other level
 * of the same site. Delete may move the default flag to another level before removing the record.
 * Status updates change only the status. Each method runs in a unit of work, so its inserts and
 * updates are saved together.
 */
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Distribution.Manager;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Distribution
{
    [Authorize]
    public class DistributionLevelsAdminAppService : ApplicationService, IDistributionLevelsAdminAppService
    {
        private readonly ISitesRepository _sitesRepository;
        private readonly IDistributionLevelsRepository _distributionLevelsRepository;
        private readonly DistributionLevelsManager _distributionLevelsManager;

        public DistributionLevelsAdminAppService(ISitesRepository sitesRepository, IDistributionLevelsRepository distributionLevelsRepository, DistributionLevelsManager distributionLevelsManager)
        {
            _sitesRepository = sitesRepository;
            _distributionLevelsRepository = distributionLevelsRepository;
            _distributionLevelsManager = distributionLevelsManager;
        }

        /// <summary>
        /// 分页获取分销等级
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<PagedResultDto<GetDistributionLevelPageResponseDto>> GetDistributionLevelPageAsync(GetDistributionLevelPageRequestDto input)
        {
            PagedResultDto<GetDistributionLevelPageResponseDto> response = new PagedResultDto<GetDistributionLevelPageResponseDto>();

            // The site is loaded only to confirm it exists. An unknown code throws
            // DataNotExistsErrorException("site") before any query runs.
            var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
            if (site == null)
            {
                throw new DataNotExistsErrorException("site");
            }

            // Converts the page request into ABP paging. PageSize becomes the take count and
            // GetSkipCount supplies the offset.
            var requestDto = new PagedAndSortedResultRequestDto()
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount(),
            };

            var query = await _distributionLevelsRepository.GetQueryableAsync().ConfigureAwait(false);
            // The keyword filter is added only when Keyword is non-empty, so a blank keyword
            // returns every level of the site.
            query = query.Where(x => x.SiteCode == input.SiteCode).WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword!));

            // The count is taken before paging, so TotalCount covers every match. For example, 25
            // matches with PageSize 10 give TotalCount 25 and at most 10 Items.
            var count = query.Count();

            // Paging is applied to the query. ToList then loads the page, and each row is mapped
            // to a DTO in memory.
            List<GetDistributionLevelPageResponseDto> list = query.OrderByDescending(x => x.Sort).PageBy(requestDto)
             .ToList()
             .Select(x =>
             {
                 var dto = ObjectMapper.Map<DistributionLevels, GetDistributionLevelPageResponseDto>(x);
                 return dto;

             }).ToList();

            var rsponse = new PagedResultDto<GetDistributionLevelPageResponseDto>()
            {
                Items = list,
                TotalCount = count
            };

            response = rsponse;

            return response;
        }

        /// <summary>
        /// 创建分销等级
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<CreateDistributionLevelResponseDto> CreateDistributionLevelAsync(CreateDistributionLevelRequestDto input)
        {
            CreateDistributionLevelResponseDto response = new CreateDistributionLevelResponseDto();
            // The manager builds the entity from the request fields. Config is stored as JSON text
            // produced by Newtonsoft.Json.
            var distributionLevelModel = await _distributionLevelsManager.CreateAsync(
                input.SiteCode,
                input.Name,
                input.Synopsis,
                input.IsDefault,
                input.ICO,
                input.CardBackGroundColor,
                input.CardBackGroundImage,
                JsonConvert.SerializeObject(input.Config),
                input.Sort,
                input.Status).ConfigureAwait(false);

            var result = await _distributionLevelsRepository.InsertAsync(distributionLevelModel).ConfigureAwait(false);

            // The new level is inserted first. When it is flagged default, every other level with
            // the same SiteCode loads, gets IsDefault set to false through the manager, and is
            // saved in one UpdateManyAsync call.
            if (input.IsDefault)
            {
                var distributionLevels = await _distributionLevelsRepository.GetListAsync(x => x.Id != distributionLevelModel.Id && x.SiteCode == distributionLevelModel.SiteCode).ConfigureAwait(false);
                // The Any check skips the bulk update when the site has no other levels.
                if (distributionLevels.Any())
                {
                    foreach (var item in distributionLevels)
                    {
                        await _distributionLevelsManager.UpdateIsDefaultAsync(item, false).ConfigureAwait(false);
                    }

                    await _distributionLevelsRepository.UpdateManyAsync(distributionLevels).ConfigureAwait(false);
                }
            }

            // Success is judged only from the inserted entity's Id compared with Guid.Empty.
            response = new CreateDistributionLevelResponseDto { Result = result?.Id != Guid.Empty };
            return response;
        }

        /// <summary>
        /// 更新分销等级
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task UpdateDistributionLevelAsync(Guid id, UpdateDistributionLevelRequestDto input)
        {
            // Fetches a list and takes its first item. An unknown id throws
            // DataNotExistsErrorException.
            var distributionLevels = await _distributionLevelsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false);
            var distributionLevel = distributionLevels.FirstOrDefault();
            if (distributionLevel == null)
            {
                throw new DataNotExistsErrorException("distributionLevel");
            }

            // The manager overwrites all editable fields on the loaded entity, including IsDefault
            // and the re-serialized Config. The entity is then saved below.
            await _distributionLevelsManager.UpdateAsync(
                distributionLevel,
                input.Name,
                input.Synopsis,
                input.IsDefault,
                input.ICO,
                input.CardBackGroundColor,
                input.CardBackGroundImage,
                JsonConvert.SerializeObject(input.Config),
                input.Sort,
                input.Status).ConfigureAwait(false);

            await _distributionLevelsRepository.UpdateAsync(distributionLevel).ConfigureAwait(false);
            // Same clearing step as in create. Setting IsDefault to false on this level does not
            // promote any other level, so a site can end up with no default.
            if (input.IsDefault)
            {
                var distributionLevels_2 = await _distributionLevelsRepository.GetListAsync(x => x.Id != distributionLevel.Id && x.SiteCode == distributionLevel.SiteCode).ConfigureAwait(false);
                if (distributionLevels_2.Any())
                {
                    foreach (var item in distributionLevels_2)
                    {
                        await _distributionLevelsManager.UpdateIsDefaultAsync(item, false).ConfigureAwait(false);
                    }

                    await _distributionLevelsRepository.UpdateManyAsync(distributionLevels_2).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// 删除分销等级
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task DeleteDistributionLevelAsync(Guid id)
        {
            // A missing id throws before any default flags are touched.
            var distributionLevel = await _distributionLevelsRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
            if (distributionLevel == null)
            {
                throw new DataNotExistsErrorException("distributionLevel");
            }

            // This query excludes only the level being deleted and has no SiteCode condition.
            var distributionLevels = (await _distributionLevelsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id != id);

            if (distributionLevels.Any())
            {
                // When exactly one other level remains, it is flagged default and saved. With two
                // or more remaining, no flag changes.
                if (distributionLevels.Count() == 1)
                {
                    await _distributionLevelsManager.UpdateIsDefaultAsync(distributionLevels.FirstOrDefault(), true).ConfigureAwait(false);
                    await _distributionLevelsRepository.UpdateAsync(distributionLevels.FirstOrDefault()).ConfigureAwait(false);
                }
            }
            else
            {
                // When no other level exists, the level about to be deleted is flagged default and
                // saved, then deleted below.
                if (!distributionLevel.IsDefault)
                {
                    await _distributionLevelsManager.UpdateIsDefaultAsync(distributionLevel, true).ConfigureAwait(false);
                    await _distributionLevelsRepository.UpdateAsync(distributionLevel).ConfigureAwait(false);
                }
            }

            // The delete runs last, after any default-flag updates in the same unit of work.
            await _distributionLevelsRepository.DeleteAsync(distributionLevel).ConfigureAwait(false);
        }

        /// <summary>
        /// 查询分销等级
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<GetDistributionLevelResponseDto> GetDistributionLevelAsync(Guid id)
        {
            GetDistributionLevelResponseDto response = new GetDistributionLevelResponseDto();

            // Uses the same load-or-throw lookup as the update methods.
            var distributionLevels = await _distributionLevelsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false);
            var distributionLevel = distributionLevels.FirstOrDefault();
            if (distributionLevel == null)
            {
                throw new DataNotExistsErrorException("distributionLevel");
            }

            // The stored entity is mapped directly, so Config is returned in whatever form the
            // mapping gives the JSON string.
            response = ObjectMapper.Map<DistributionLevels, GetDistributionLevelResponseDto>(distributionLevel);
            return response;
        }

        /// <summary>
        /// 更新分销等级状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task UpdateDistributionLevelStatusAsync(Guid id, UpdateDistributionLevelStatusRequestDto input)
        {
            var distributionLevels = await _distributionLevelsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false);
            var distributionLevel = distributionLevels.FirstOrDefault();
            if (distributionLevel == null)
            {
                throw new DataNotExistsErrorException("distributionLevel");
            }

            // Only the status changes. IsDefault and the other fields are left as they are.
            await _distributionLevelsManager.UpdateStatusAsync(distributionLevel, input.Status).ConfigureAwait(false);

            await _distributionLevelsRepository.UpdateAsync(distributionLevel).ConfigureAwait(false);
        }
    }
}
