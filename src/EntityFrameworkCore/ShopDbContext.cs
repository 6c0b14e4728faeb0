/*
 * Defines the single EF Core model that every repository in this namespace reads and writes
 * through. Each DbSet puts an entity into the model, and the repositories and GoodsRepository's
 * filter query those sets by type. Model rules are applied in two stages. ConfigureConventions
 * fixes the column shape of every decimal property. OnModelCreating then adds per-entity mappings
 * on top of the ABP base model: a list stored as delimited text, and property names read from
 * other columns through MySQL-style computed-column SQL with backtick quoting and IFNULL.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Customer;
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.RefundRecords;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.ShopFreights;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.WriteOff;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.Tag;
using QuaviNia.XTime.Site.User;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

/// <summary>
/// Every entity of the shop and the parts of the Site module it reads, on MariaDB.
/// </summary>
public class ShopDbContext : AbpDbContext<ShopDbContext>
{
    public DbSet<UserAddresses> UserAddresses { get; set; }

    public DbSet<UserInvoiceTitles> UserInvoiceTitles { get; set; }

    public DbSet<UserPoints> UserPoints { get; set; }

    public DbSet<UserExtends> UserExtends { get; set; }

    public DbSet<UserCapitalAccounts> UserCapitalAccounts { get; set; }

    public DbSet<UserCommissions> UserCommissions { get; set; }

    public DbSet<UserWithdrawal> UserWithdrawal { get; set; }

    /// <summary>
    /// This entity and IdentityUser from ABP Identity are both mapped here, so two user entity
    /// types exist side by side in this one context.
    /// </summary>
    public DbSet<Domain.Users.Users> Users { get; set; }

    public DbSet<IdentityUser> IdentityUsers { get; set; }

    public DbSet<Applications> Applications { get; set; }

    public DbSet<ApplicationClients> ApplicationClients { get; set; }

    public DbSet<UserLoginProviders> UserLoginProviders { get; set; }

    public DbSet<Sites> Sites { get; set; }

    public DbSet<Channels> Channels { get; set; }

    /// <summary>
    /// GoodsRepository.FilterAsync starts every goods query from this set.
    /// </summary>
    public DbSet<Goods.Goods> Goods { get; set; }

    public DbSet<GoodsSKU> GoodsSKU { get; set; }

    public DbSet<GoodsCollect> GoodsCollect { get; set; }

    public DbSet<GoodsInfo> GoodsInfo { get; set; }

    /// <summary>
    /// GoodsRepository reads this set through Set&lt;GoodsCategories&gt;() for its category filter,
    /// as a correlated subquery keyed by GoodsId and CategoryId.
    /// </summary>
    public DbSet<GoodsCategories> GoodsCategories { get; set; }

    public DbSet<GoodsTags> GoodsTags { get; set; }

    public DbSet<GoodsSpec> GoodsSpec { get; set; }

    public DbSet<Categories> Categories { get; set; }

    public DbSet<Marketing.Marketing> Marketing { get; set; }

    public DbSet<MarketingActivityGoods> MarketingActivityGoods { get; set; }

    public DbSet<EquityCards> EquityCards { get; set; }

    public DbSet<MarketingGroupBuy> MarketingGroupBuy { get; set; }

    public DbSet<ActivityPage> ActivityPage { get; set; }

    public DbSet<GroupSolitaire> GroupSolitaire { get; set; }

    public DbSet<GroupSolitaireGoods> GroupSolitaireGoods { get; set; }

    public DbSet<GroupSolitaireOrder> GroupSolitaireOrder { get; set; }

    public DbSet<ProbabilityGames> ProbabilityGames { get; set; }

    public DbSet<ProbabilityGamePrizes> ProbabilityGamePrizes { get; set; }

    public DbSet<ProbabilityGameRecords> ProbabilityGameRecords { get; set; }

    public DbSet<Orders> Orders { get; set; }

    public DbSet<MarketingActivityOrders> MarketingActivityOrders { get; set; }

    public DbSet<MarketingNoticeLog> MarketingNoticeLog { get; set; }

    public DbSet<MarketingSession> MarketingSession { get; set; }

    public DbSet<MarketingStatistic> MarketingStatistic { get; set; }

    public DbSet<MarketingConfig> MarketingConfig { get; set; }

    public DbSet<MarketingGroupBuyOrder> MarketingGroupBuyOrder { get; set; }

    public DbSet<UserLevels> UserLevels { get; set; }

    public DbSet<Coupons> Coupons { get; set; }

    public DbSet<CouponsGoods> CouponsGoods { get; set; }

    public DbSet<UserCoupons> UserCoupons { get; set; }

    public DbSet<OrderGoods> OrderGoods { get; set; }

    public DbSet<OrderGoodsReviews> OrderGoodsReviews { get; set; }

    public DbSet<Supplier.Supplier> Supplier { get; set; }

    public DbSet<Tags> Tags { get; set; }

    public DbSet<OrdersItem> OrdersItem { get; set; }

    public DbSet<RefundRecord> RefundRecord { get; set; }

    public DbSet<WriteOffCode> WriteOffCode { get; set; }

    public DbSet<ShopFreight> ShopFreight { get; set; }

    public DbSet<SystemConfigGroup> SystemConfigGroup { get; set; }

    public DbSet<SaasUserConfig> SaasUserConfig { get; set; }

    public DbSet<SaasPlatformPreset> SaasPlatformPreset { get; set; }

    public DbSet<TotalOrders> TotalOrders { get; set; }

    public DbSet<OrderLogistics> OrderLogistics { get; set; }

    public DbSet<LogisticsCompanies> LogisticsCompanies { get; set; }

    /// <summary>
    /// This is the only entity in the shown repositories whose key is an int rather than a Guid.
    /// </summary>
    public DbSet<Regions> Regions { get; set; }

    public DbSet<LinkedMallProcureGoods> LinkedMallProcureGoods { get; set; }

    public DbSet<LinkedMallMainOrder> LinkedMallMainOrder { get; set; }

    public DbSet<LinkedMallSubOrder> LinkedMallSubOrder { get; set; }

    public DbSet<LinkedMallCallBackRecords> LinkedMallCallBackRecords { get; set; }

    public DbSet<LinkedMallLogistics> LinkedMallLogistics { get; set; }

    public DbSet<LinkedMallGoods> LinkedMallGoods { get; set; }

    public DbSet<LinkedMallSubOrderAfterSale> LinkedMallSubOrderAfterSale { get; set; }

    public DbSet<OrderAddresses> OrderAddresses { get; set; }

    public DbSet<AfterSalesOrders> AfterSalesOrders { get; set; }

    public DbSet<TotalOrderInvoices> TotalOrderInvoices { get; set; }

    public DbSet<OrderGroupon> OrderGroupon { get; set; }

    public DbSet<OrderPayments> OrderPayments { get; set; }

    public DbSet<OrderUserPayBehaviorRecord> OrderUserPayBehaviorRecord { get; set; }

    public DbSet<LinkedMallDistributionOrders> LinkedMallDistributionOrders { get; set; }

    public DbSet<MysteryCodes> MysteryCodes { get; set; }

    public DbSet<UserRelationships> UserRelationships { get; set; }

    public DbSet<PointsMallActivity> PointsMallActivity { get; set; }

    public DbSet<BfMerchantRegister> BfMerchantRegister { get; set; }

    public DbSet<BfAccountConfig> BfAccountConfig { get; set; }

    public DbSet<PointsMallActivityGoods> PointsMallActivityGoods { get; set; }

    public DbSet<PointsMallActivityOrder> PointsMallActivityOrder { get; set; }

    public DbSet<EquityCardRecords> EquityCardRecords { get; set; }

    public DbSet<AfterSalesOrderRecords> AfterSalesOrderRecords { get; set; }

    public DbSet<AfterSalesOrderGoods> AfterSalesOrderGoods { get; set; }

    public DbSet<AfterSalesOrderRefund> AfterSalesOrderRefund { get; set; }

    public DbSet<OrderPaySplitRefundApply> OrderPaySplitRefundApply { get; set; }

    public DbSet<OrderPaySplitRecords> OrderPaySplitRecords { get; set; }

    public DbSet<OrderPaySplitRefundRecords> OrderPaySplitRefundRecords { get; set; }

    public DbSet<OrderAdjustPriceLog> OrderAdjustPriceLog { get; set; }

    public DbSet<OrderInvoices> OrderInvoices { get; set; }

    public DbSet<UserLogins> UserLogins { get; set; }

    public DbSet<EquityCardDistributionUserRelationship> EquityCardDistributionUserRelationship { get; set; }

    public DbSet<DistributionCommission> DistributionCommission { get; set; }

    public DbSet<DistributionGroups> DistributionGroups { get; set; }

    public DbSet<DistributionUserGroups> DistributionUserGroups { get; set; }

    public DbSet<DistributionUserStatisticsInfo> DistributionUserStatisticsInfo { get; set; }

    public DbSet<DistributionLevels> DistributionLevels { get; set; }

    public DbSet<DistributionUserCodes> DistributionUserCodes { get; set; }

    public DbSet<DistributionUserRelationship> DistributionUserRelationship { get; set; }

    public DbSet<DistributionCommissionCalcLogs> DistributionCommissionCalcLogs { get; set; }

    public DbSet<Shop.SignIn> SignIn { get; set; }

    public DbSet<Shop.SignInPrize> SignInPrize { get; set; }

    public DbSet<Shop.SignInRules> SignInRules { get; set; }

    public DbSet<Consultant.Consultant> Consultant { get; set; }

    public DbSet<Consultant.ConsultantUser> ConsultantUser { get; set; }

    public DbSet<EquityCardExchange> EquityCardExchange { get; set; }

    public DbSet<EquityCardDistributionLevels> EquityCardDistributionLevels { get; set; }

    public DbSet<EquityCardDistributionUserLevels> EquityCardDistributionUserLevels { get; set; }

    public DbSet<EquityCardDistributionGroups> EquityCardDistributionGroups { get; set; }

    public DbSet<EquityCardDistributionUserGroups> EquityCardDistributionUserGroups { get; set; }

    public DbSet<EquityCardDistributionUserCodes> EquityCardDistributionUserCodes { get; set; }

    public DbSet<EquityCardUserStatisticsInfo> EquityCardUserStatisticsInfo { get; set; }

    public DbSet<EquityCardRecordStatisticsInfo> EquityCardRecordStatisticsInfo { get; set; }

    /// <summary>
    /// Options such as the provider and connection come entirely from the caller, which is normally
    /// ABP's DbContext registration.
    /// </summary>
    public ShopDbContext(DbContextOptions<ShopDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Money is kept to the cent.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // This applies to every decimal property in the model, not only money, and per-property
        // settings in OnModelCreating can still override it. Columns become decimal(18,2), so they
        // hold at most 16 digits before the point, and a value like 12.345 is not kept beyond two
        // places.
        configurationBuilder.Properties<decimal>().HavePrecision(18, 2);
    }

    /// <summary>
    /// A promotion's sites are kept as one ';'-separated column.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs first so the ABP base mappings are in place before the shop-specific ones below are
        // applied on top of them.
        base.OnModelCreating(modelBuilder);
        // For example, ["a","b"] is stored as "a;b". RemoveEmptyEntries makes an empty column read
        // back as an empty list and drops blanks from "a;;b". An id that itself contains ';' would
        // come back as two ids. The ValueComparer compares element by element and snapshots a copy
        // with ToList(), so adding to or removing from the same list instance is detected as a
        // change. Without it, only replacing the whole list would be saved.
        modelBuilder.Entity<Marketing.Marketing>().Property(x => x.SiteIds).HasConversion(
            siteIds => string.Join(';', siteIds),
            column => column.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList(),
            new Microsoft.EntityFrameworkCore.ChangeTracking.ValueComparer<List<string>>((a, b) => a.SequenceEqual(b), x => x.Aggregate(0, (hash, item) => HashCode.Combine(hash, item.GetHashCode())), x => x.ToList()));
        // A name that older code reads for another column is that column, computed, so that queries can use it.
        modelBuilder.Entity<Orders>().Property(x => x.UserId).HasComputedColumnSql("IFNULL(`CreatorId`, '00000000-0000-0000-0000-000000000000')");
        // EF Core treats computed columns as generated on both insert and update, so a value
        // assigned to Channel in code is never written. Only ChannelCode is saved, and Channel is
        // read back from it. The same rule holds for every computed property below.
        modelBuilder.Entity<Orders>().Property(x => x.Channel).HasComputedColumnSql("`ChannelCode`");
        modelBuilder.Entity<Orders>().Property(x => x.PayTime).HasComputedColumnSql("`PayDate`");
        modelBuilder.Entity<Orders>().Property(x => x.DeliveryType).HasComputedColumnSql("`Type`");
        modelBuilder.Entity<Orders>().Property(x => x.Points).HasComputedColumnSql("`UsedPoints`");
        modelBuilder.Entity<TotalOrders>().Property(x => x.No).HasComputedColumnSql("`TotalNo`");
        // OrderId on OrderPayments therefore always equals TotalOrderId, so joins on it refer to
        // the total order, not an individual Orders row.
        modelBuilder.Entity<OrderPayments>().Property(x => x.OrderId).HasComputedColumnSql("`TotalOrderId`");
        modelBuilder.Entity<Channels>().Property(x => x.SitesId).HasComputedColumnSql("`SiteId`");
        modelBuilder.Entity<Domain.Users.Users>().Property(x => x.NickName).HasComputedColumnSql("`Name`");
        modelBuilder.Entity<Domain.Users.Users>().Property(x => x.Mobile).HasComputedColumnSql("`PhoneNumber`");
        // Queries filtering OrderGoods by GoodsSKUId run against the SKUId column.
        modelBuilder.Entity<OrderGoods>().Property(x => x.GoodsSKUId).HasComputedColumnSql("`SKUId`");
        modelBuilder.Entity<UserExtends>().Property(x => x.AvatarUrl).HasComputedColumnSql("`Avatar`");
        // Marks the UserProfile navigation required, so EF Core treats every Users entity as
        // always having its profile rather than as optional.
        modelBuilder.Entity<Domain.Users.Users>().Navigation(x => x.UserProfile).IsRequired();
    }
}
