/*
 * Declares admin calls on card exchange entries: add, update, delete, three reads by id that all
 * return EquityCardExchangeDto, a page, and two exports built from the same request.
 * EquityCardExchangeExportFunctionAsync returns an MVC IActionResult, so it shapes the HTTP
 * response itself, while GetEquityCardExchangePageExportFunctionAsync returns the rows as a paged
 * DTO. Delete answers with the create/update response.
 */
using Microsoft.AspNetCore.Mvc;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// The admin's management of card exchange entries (not published remotely).
/// </summary>
public interface IEquityCardExchangeAdminAppService : IApplicationService
{
    Task<IActionResult> EquityCardExchangeExportFunctionAsync(EquityCardExchangeExportRequestDto input);

    Task<EquityCardExchangeCreateUpdateResponseDto> UpdateEquityCardExchangeFunctionAsync(Guid id, EquityCardExchangeUpdateDto input);

    Task<EquityCardExchangeDto> SelectFunctionAdminAsync(Guid id);

    Task<EquityCardExchangeDto> GetAdminAsync(Guid id);

    Task<EquityCardExchangeCreateUpdateResponseDto> AddEquityCardExchangeFunctionAsync(EquityCardExchangeCreateDto input);

    Task<EquityCardExchangeCreateUpdateResponseDto> DeleteEquityCardExchangeFunctionAsync(Guid id);

    Task<EquityCardExchangeDto> GetEquityCardExchangeInfoFunctionAsync(Guid id);

    Task<PagedResultDto<EquityCardExchangePageResponseDto>> GetEquityCardExchangePageFunctionAsync(EquityCardExchangePageRequestDto input);

    Task<PagedResultDto<EquityCardExchangeExportResponseDto>> GetEquityCardExchangePageExportFunctionAsync(EquityCardExchangeExportRequestDto input);
}
