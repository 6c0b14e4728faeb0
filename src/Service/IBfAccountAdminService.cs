using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Shop.Service.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Service;

/// <summary>
/// BaoFu (宝付) merchant accounts: open, BaoFu's open notice, query, modify and list.
/// </summary>
public interface IBfAccountAdminService : IApplicationService
{
    Task<BfAccountCreateResponseDto> OpenAsync(BfAccountCreateRequestDto input);

    Task OpenNotifyAsync(string registerId);

    Task<CreateAccountQueryResponseDto> QueryAsync(Guid registerId);

    Task<AccountModifyResponseDto> ModifyAsync(BfAccountModifyRequestDto input);

    Task<PagedResultDto<BfAccountCreatePageResponseDto>> GetPageAsync(BfAccountCreatePageRequestDto input);
}
