/*
 * Reads one distribution level, by id or by trimmed name, from the repository and maps it to a DTO
 * with ABP's object mapper. Both lookups return a default-constructed DTO, not null, when no row
 * matches. Any exception is logged and then rethrown, so callers still see the failure.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Marketing.Dto;

namespace QuaviNia.XTime.Shop.Marketing;
/// <summary>
/// APP端 权益卡分销等级服务实现类 Service
/// </summary>
[Authorize]
public class EquityCardDistributionLevelsAppService : ApplicationService, IEquityCardDistributionLevelsAppService
{
    private readonly IEquityCardDistributionLevelsRepository _repository;
    private readonly EquityCardDistributionLevelManager _equityCardDistributionLevelManager;
    private readonly ILogger<EquityCardDistributionLevelsAppService> _logger;

    /// <summary>
    /// 构造函数
    /// </summary>
    public EquityCardDistributionLevelsAppService(
        IEquityCardDistributionLevelsRepository repository,
        EquityCardDistributionLevelManager equityCardDistributionLevelManager,
        ILogger<EquityCardDistributionLevelsAppService> logger)
    {
        _repository = repository;
        _equityCardDistributionLevelManager = equityCardDistributionLevelManager;
        _logger = logger;
    }

    /// <summary>
    /// 获取权益卡分销等级
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionLevelDto> GetByIdAsync(Guid id)
    {
        // Returned unchanged when no level has this id, so a caller spots a miss by the DTO's
        // empty fields rather than by null.
        var response = new EquityCardDistributionLevelDto();

        try
        {
            var levelModel = await _repository.FindAsync(x => x.Id == id, true);
            if (levelModel == null)
            {
                return response;
            }

            // 转换为Dto
            var levelDto = ObjectMapper.Map<EquityCardDistributionLevels, EquityCardDistributionLevelDto>(levelModel);

            response = levelDto;
            return response;
        }
        catch (Exception e)
        {
            // Logs with the exception attached; the bare throw below rethrows the original
            // exception with its stack trace.
            _logger.LogError(e, "获取权益卡分销等级");
            throw;
        }
    }

    /// <summary>
    /// 获取权益卡分销等级
    /// </summary>
    [UnitOfWork]
    [RemoteService(false)]
    public virtual async Task<EquityCardDistributionLevelDto> GetByNameAsync(string name)
    {
        var response = new EquityCardDistributionLevelDto();

        try
        {
            // Only the argument is trimmed, and stored names are compared as they are: "  Gold "
            // matches a stored "Gold" but not a stored " Gold". A null name throws when Trim is
            // evaluated, which lands in the catch below. If several levels share a name, whichever
            // row the query yields first is used.
            var levelModel = (await _repository.GetQueryableAsync()).FirstOrDefault(x => x.Name == name.Trim());
            if (levelModel == null)
            {
                return response;
            }

            // 转换为Dto
            var levelDto = ObjectMapper.Map<EquityCardDistributionLevels, EquityCardDistributionLevelDto>(levelModel);

            response = levelDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取权益卡分销等级");
            throw;
        }
    }
}
