using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Common.Helper.IdHelp;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing.Dto;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// The domain service of orders; the admin order service holds it. Makes the order of an equity card (a number no
/// other order has, waiting for payment) and cancels it; the order log is written to the application log.
/// </summary>
public class OrderManager : DomainService
{
    private readonly IOrdersRepository _ordersRepository;
    private readonly ILogger<OrderManager> _logger;
    private readonly IGuidGenerator _guidGenerator;

    public OrderManager(IOrdersRepository ordersRepository, ILogger<OrderManager> logger, IGuidGenerator guidGenerator)
    {
        _ordersRepository = ordersRepository;
        _logger = logger;
        _guidGenerator = guidGenerator;
    }

    /// <summary>A card order needs its site, card and buyer.</summary>
    public Task ValidationCheckCreateEquityCardOrderCreateAsync(EquityCardOrderCreateDto input)
    {
        if (string.IsNullOrWhiteSpace(input.SiteCode))
        {
            throw new ParameterValueErrorException(nameof(input.SiteCode));
        }

        if (input.EquityCardId == Guid.Empty)
        {
            throw new ParameterValueErrorException(nameof(input.EquityCardId));
        }

        if (input.UserId == Guid.Empty)
        {
            throw new ParameterValueErrorException(nameof(input.UserId));
        }

        return Task.CompletedTask;
    }

    public async Task<string> TryGeneratingUniqueOrderNumberAsync(string siteCode)
    {
        string orderNo;
        do
        {
            orderNo = IdWorkHelper.CreateBusinessNo(IdWorkHelper.Create().NextId().ToString());
        }
        while (await _ordersRepository.FindAsync(x => x.No == orderNo && x.SiteCode == siteCode).ConfigureAwait(false) != null);

        return orderNo;
    }

    /// <summary>
    /// A new order of the buyer with its id, waiting for payment; the buyer's names, member id and union id are not kept on
    /// the order. The caller saves.
    /// </summary>
    public Task<Orders> CreateEquityCardOrderAsync(string orderNo, string siteCode, string userName, Guid userId, int usedPoints, string couponIds,
        string userRealName, string memberId, string userPhone, decimal freight, DeliveryType deliveryType, decimal couponPrice,
        decimal pointDeductionMoney, decimal adjustMoney, decimal totalMoney, decimal totalPayMoney, int payType, string message, string remark,
        string EquityCardUnionId = null) =>
        Task.FromResult(new Orders(_guidGenerator.Create())
        {
            No = orderNo,
            SiteCode = siteCode,
            CreatorId = userId,
            Status = OrderStatus.WaitForPayment,
            PaymentStatus = PaymentStatus.Waitpayment,
            Type = deliveryType,
            UsedPoints = usedPoints,
            CouponIds = couponIds,
            UserMobile = userPhone,
            Freight = freight,
            CouponPrice = couponPrice,
            PointDeductionMoney = pointDeductionMoney,
            AdjustMoney = adjustMoney,
            TotalMoney = totalMoney,
            TotalPayMoney = totalPayMoney,
            PayType = payType,
            Message = message,
            Remark = remark
        });

    public Task CreateOrderLogAsync(string siteCode, Orders order, OrderLogType logType, bool isSuccess, Guid userId, string userName)
    {
        _logger.LogInformation("订单日志 {SiteCode} {OrderNo} {LogType} 成功:{IsSuccess} 操作人:{UserId} {UserName}", siteCode, order.No, logType, isSuccess, userId, userName);
        return Task.CompletedTask;
    }

    /// <summary>Cancels the order (the operator type goes to the order log).</summary>
    public Task UpdateOrderCancel(Orders order, int operatorType)
    {
        order.Status = OrderStatus.Canceled;
        _logger.LogInformation("订单取消 {OrderNo} 操作类型:{OperatorType}", order.No, operatorType);
        return Task.CompletedTask;
    }
}
