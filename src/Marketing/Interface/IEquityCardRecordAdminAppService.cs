/*
 * Declares admin reads of card records, an update whose body names the record, and two exports.
 * Both exports take the same page request as GetPageFunctionAdminAsync and return an MVC
 * IActionResult, so they write the response themselves. Three reads by id return the same
 * EquityCardRecordsDto.
 */
using Microsoft.AspNetCore.Mvc;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// The admin's view of card records and their exports (not published remotely).
/// </summary>
public interface IEquityCardRecordAdminAppService : IApplicationService
{
    Task<PagedResultDto<EquityCardRecordsPageResponseDto>> GetPageFunctionAdminAsync(EquityCardRecordsPageRequestDto input);

    Task<EquityCardRecordsDto> GetEquityCardRecordFunctionAsync(Guid id);

    Task<EquityCardRecordsDto> SelectFunctionAdminAsync(Guid id);

    Task<EquityCardRecordsDto> GetAdminAsync(Guid id);

    Task<EquityCardRecordsCreateUpdateResponseDto> UpdateAdminEquityCardRecordsFunctionAsync(EquityCardRecordsUpdateDto input);

    Task<IActionResult> EquityCardRecordExportFunctionAsync(EquityCardRecordsPageRequestDto input);

    Task<IActionResult> EquityCardRecordExportListFunctionAsync(EquityCardRecordsPageRequestDto input);
}
