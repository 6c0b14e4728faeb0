/*
 * Declares the user's card-record calls. Buying runs through EquityCardPriceCalculateFunctionAsync
 * for the amount, then CreateOrderFunctionAsync and OrderPayFunctionAsync, which both answer with
 * OrderPayResponseDto, then OrderPayCallbackFunctionAsync keyed by an app id. Records can also be
 * created, updated and read several ways, and GetRecordFunctionAsync lists a user's cards.
 */
using QuaviNia.XTime.Shop.Marketing.Dto;
using QuaviNia.XTime.Shop.Shop.Dto;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// A user's card records: reading them, buying a card (order, pay, callback) and opening it once paid (not
/// published remotely).
/// </summary>
public interface IEquityCardRecordsAppService : IApplicationService
{
    Task<EquityCardRecordsDto> GetLatestRecordFunctionAsync(EquityCardRecordsLatestRequestDto input);

    Task<EquityCardRecordsDto> GetEquityCardRecordFunctionAsync(Guid id);

    Task<EquityCardRecordsDto> SelectFunctionAsync(Guid id);

    Task<EquityCardRecordsDto> GetAsync(Guid id);

    Task<EquityCardRecordsCreateUpdateResponseDto> CreateEquityCardRecordsFunctionAsync(EquityCardRecordsCreateDto input);

    Task<EquityCardRecordsCreateUpdateResponseDto> UpdateEquityCardRecordsFunctionAsync(EquityCardRecordsUpdateDto input);

    Task<EquityCardPriceCalculateResponseDto> EquityCardPriceCalculateFunctionAsync(EquityCardPriceCalculateDto input);

    Task<OrderPayResponseDto> CreateOrderFunctionAsync(EquityCardOrderCreateDto input);

    Task<OrderPayResponseDto> OrderPayFunctionAsync(OrderPayInfoRequestDto payRequestDto);

    Task<OrderPayCallbackResponseDto> OrderPayCallbackFunctionAsync(Guid appId);

    /// <summary>
    /// Returns a bare Task, so callers learn of failure only through exceptions.
    /// </summary>
    Task AddEquityCardRecordStatisticsInfo(Guid userId, Guid equityCardId, string siteCode);

    Task<EquityCardDistributionRegisterYjyResponseDto> RegisterYjyFunctionAsync(Guid recordId);

    /// <summary>
    /// Takes the user id explicitly, unlike the other reads here, which go by record id or request
    /// body.
    /// </summary>
    Task<List<UserEquityCardsDto>> GetRecordFunctionAsync(Guid userId);

    Task<EquityCardRecordsDto> GetByIdAsync(Guid id);
}
