/*
 * Provides admin operations on distribution levels: a filtered paged list, lookup by id or by
 * name, create, update and delete. Each runs in a unit of work, logs failures and rethrows them.
 * Create and field changes go through EquityCardDistributionLevelManager, which builds the entity
 * or applies each setter, and the repository then persists the result. The level's Config arrives
 * as DistributionLevelConfigDto, is mapped to DistributionLevelConfig before reaching the manager,
 * and is read back in GetAsync by deserialising it with JsonHelper. A missing record produces a
 * default response DTO rather than an exception, so write operations report failure by leaving
 * Result unset.
 */
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.XTime.Shop.Marketing.Manager;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Logging;
using Volo.Abp.Uow;
using Volo.Abp.Application.Dtos;
using System.ComponentModel.DataAnnotations;
using Volo.Abp;
using System.Linq;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Mvc;
using System;
using QuaviNia.XTime.Shop.Marketing.Config;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;

namespace QuaviNia.XTime.Shop.Marketing;

[Authorize]
public class EquityCardDistributionLevelsAdminAppService : ApplicationService, IEquityCardDistributionLevelsAdminAppService
{
    private readonly IEquityCardDistributionLevelsRepository _repository;
    /// <summary>
    /// Builds new level entities and applies each field change during updates.
    /// </summary>
    private readonly EquityCardDistributionLevelManager _equityCardDistributionLevelManager;
    private readonly ILogger<EquityCardDistributionLevelsAdminAppService> _logger;

    public EquityCardDistributionLevelsAdminAppService(IEquityCardDistributionLevelsRepository repository,
        EquityCardDistributionLevelManager equityCardDistributionLevelManager,
        ILogger<EquityCardDistributionLevelsAdminAppService> logger)
    {
        _repository = repository;
        _equityCardDistributionLevelManager = equityCardDistributionLevelManager;
        _logger = logger;
    }

    /// <summary>
    /// 分页查询等级列表
    /// </summary>
    /// <param name="input">请求参数</param>
    /// <returns>等级列表</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<PagedResultDto<EquityCardDistributionLevelsPageResponseDto>> GetPageAsync(
        EquityCardDistributionLevelsPageRequestDto input)
    {
        PagedResultDto<EquityCardDistributionLevelsPageResponseDto> response = new PagedResultDto<EquityCardDistributionLevelsPageResponseDto>();
        PagedAndSortedResultRequestDto requestDto = new PagedAndSortedResultRequestDto();
        try
        {
            // The page size becomes MaxResultCount, and the request DTO's GetSkipCount supplies
            // the row offset.
            requestDto.MaxResultCount = input.PageSize;
            requestDto.SkipCount = input.GetSkipCount();
            // WhereIf adds a condition only when its flag is true. With neither SiteCode nor
            // Keyword set, every level is returned; a keyword matches a substring of either Name
            // or Synopsis.
            var query = (await _repository.GetQueryableAsync())
                .WhereIf(!input.SiteCode.IsNullOrEmpty(), x => x.SiteCode == input.SiteCode)
                .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword) || x.Synopsis.Contains(input.Keyword));
            
            // PageBy applies Skip and Take on the query and ToList executes it. Mapping happens
            // afterwards in memory, because ObjectMapper calls cannot be translated into the
            // database query.
            var list = query.PageBy(requestDto)
                .ToList()
                .Select(x =>
                {
                    var d = ObjectMapper.Map<EquityCardDistributionLevels, EquityCardDistributionLevelsPageResponseDto>(x);
                    return d;
                }).ToList();
            // The count is taken on the filtered query without paging, so it is the total number
            // of matches. For example, 45 matching levels with a page size of 20 give at most 20
            // items and a count of 45.
            var count = query.Count();
            response = new PagedResultDto<EquityCardDistributionLevelsPageResponseDto>(count, list);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "分页获取列表");
            throw;
        }

        return response;
    }
    
    /// <summary>
    /// 获取单个等级信息
    /// </summary>
    /// <param name="id">等级ID</param>
    /// <returns>等级信息</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionLevelResponseDto> GetAsync([Required] Guid id)
    {
        // Returned unchanged when no level has this id.
        EquityCardDistributionLevelResponseDto response = new EquityCardDistributionLevelResponseDto();
        try
        {
            var levelModel = await _repository.FindAsync(x => x.Id == id);
            if (levelModel == null)
            {
                return response;
            }

            // Built field by field so that Config, held in serialised form on the entity, is
            // deserialised into DistributionLevelConfigDto. Id is taken from the argument, which
            // equals levelModel.Id because the lookup matched on it.
            EquityCardDistributionLevelResponseDto d = new EquityCardDistributionLevelResponseDto()
            {
                Id = id,
                Name = levelModel.Name,
                Synopsis = levelModel.Synopsis,
                CardBackGroundColor = levelModel.CardBackGroundColor,
                CardBackGroundImage = levelModel.CardBackGroundImage,
                ICO = levelModel.ICO,
                IsDefault = levelModel.IsDefault,
                Sort = levelModel.Sort,
                Config = JsonHelper.Deserialize<DistributionLevelConfigDto>(levelModel.Config)
            };
            response = d;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取单个等级信息");
            throw;
        }

        return response;
    }


    /// <summary>
    /// 添加等级
    /// </summary>
    /// <param name="input">请求参数</param>
    /// <returns>返回结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardsDistributionLevelCreateResponseDto> CreateAsync(EquityCardsDistributionLevelCreateRequestDto input)
    {
        EquityCardsDistributionLevelCreateResponseDto response = new EquityCardsDistributionLevelCreateResponseDto();
        try
        {
            // Converts the incoming config DTO into the domain config type that the manager's
            // CreateAsync expects.
            DistributionLevelConfig config = ObjectMapper.Map<DistributionLevelConfigDto, DistributionLevelConfig>(input.Config);
            // The manager returns the constructed entity. It is written only by the InsertAsync
            // call below, which commits with the unit of work.
            var equityCardLevel =
                await _equityCardDistributionLevelManager.CreateAsync(input.SiteCode, input.Name, input.Synopsis, input.IsDefault, input.ICO, input.CardBackGroundColor, input.CardBackGroundImage, config, input.Sort );
            await _repository.InsertAsync(equityCardLevel);
            // Result is set to true only after the insert call returns; any exception skips this
            // and propagates.
            response = new EquityCardsDistributionLevelCreateResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "添加等级");
            throw;
        }

        return response;
    }

    /// <summary>
    /// 编辑等级
    /// </summary>
    /// <param name="id">等级Id</param>
    /// <param name="input">请求参数</param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardsDistributionLevelUpdateResponseDto> UpdateAsync(Guid id, EquityCardsDistributionLevelUpdateRequestDto input)
    {
        EquityCardsDistributionLevelUpdateResponseDto response = new EquityCardsDistributionLevelUpdateResponseDto();
        try
        {
            // An unknown id returns the default response with Result unset, without raising an
            // error.
            var levelModel = await _repository.FindAsync(x => x.Id == id);
            if (levelModel == null)
            {
                return response;
            }
            DistributionLevelConfig config = ObjectMapper.Map<DistributionLevelConfigDto, DistributionLevelConfig>(input.Config);
            // SetName receives the level's stored SiteCode, not a value from the input, so an
            // update keeps the level in its current site.
            await _equityCardDistributionLevelManager.SetName(levelModel,input.Name, levelModel.SiteCode);
            await _equityCardDistributionLevelManager.SetSynopsis(levelModel, input.Synopsis);
            await _equityCardDistributionLevelManager.SetICO(levelModel, input.ICO);
            await _equityCardDistributionLevelManager.SetCardBackGroundColor(levelModel, input.CardBackGroundColor);
            await _equityCardDistributionLevelManager.SetCardBackGroundImage(levelModel, input.CardBackGroundImage);
            await _equityCardDistributionLevelManager.SetSort(levelModel, input.Sort);
            // IsDefault is not among the fields changed here, so it keeps the value it was given
            // at creation.
            await _equityCardDistributionLevelManager.SetConfig(levelModel,config);
            // The setters above modify the loaded entity, and UpdateAsync writes those changes
            // back.
            await _repository.UpdateAsync(levelModel);
            response = new EquityCardsDistributionLevelUpdateResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "修改等级信息");
            throw;
        }

        return response;
    }

    /// <summary>
    /// 删除等级
    /// </summary>
    /// <param name="levelId">等级Id</param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardsDistributionLevelDeleteResponseDto> DeleteAsync(Guid levelId)
    {
        EquityCardsDistributionLevelDeleteResponseDto response = new EquityCardsDistributionLevelDeleteResponseDto();
        try
        {
            // The existence check comes first, so a missing id returns an unset Result instead of
            // reaching DeleteAsync.
            var levelModel = await _repository.FindAsync(x => x.Id == levelId);
            if (levelModel == null)
            {
                return response;
            }

            // Deletes by id; Result becomes true only when this call completes without throwing.
            await _repository.DeleteAsync(levelId);
            response = new EquityCardsDistributionLevelDeleteResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "删除等级");
            throw;
        }

        return response;
    }

    /// <summary>
    /// 根据名称获取等级信息
    /// </summary>
    /// <param name="name">等级名称</param>
    /// <returns>等级信息</returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionLevelResponseDto> GetByNameAsync(string name)
    {
        EquityCardDistributionLevelResponseDto response = new EquityCardDistributionLevelResponseDto();
        try
        {
            // Matches Name exactly with no SiteCode condition, so the lookup covers levels of
            // every site.
            var levelModel = await _repository.FindAsync(x => x.Name == name);
            if (levelModel == null)
            {
                return response;
            }
            // Uses ObjectMapper rather than the manual construction in GetAsync, so Config here
            // comes from the mapping profile instead of JsonHelper deserialisation.
            var levelDto = ObjectMapper.Map<EquityCardDistributionLevels, EquityCardDistributionLevelResponseDto>(levelModel);
            response = levelDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "根据名称获取等级信息");
            throw;
        }      
    }

}
