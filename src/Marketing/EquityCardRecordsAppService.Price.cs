using QuaviNia.XTime.Shop.Marketing.Dto;

namespace QuaviNia.XTime.Shop.Marketing
{
    public partial class EquityCardRecordsAppService
    {
        /// <summary>
        /// The insured card's price for the order's form, as the price job computes it; an order needs the
        /// signature. A form the price rules refuse throws their exception.
        /// </summary>
        private Task<EquityCardPriceCalculateResponseDto> CalculatePriceAsync(EquityCardOrderCreateDto input) =>
            Task.FromResult(new EquityCardPriceCalculateResponseDto { CalculatePrice = (decimal)GetEquityCardPrice(input.Config, false) });
    }
}
