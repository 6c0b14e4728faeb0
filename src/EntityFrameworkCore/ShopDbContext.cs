using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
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

    public DbSet<Domain.Users.Users> Users { get; set; }

    public DbSet<IdentityUser> IdentityUsers { get; set; }

    public DbSet<Applications> Applications { get; set; }

    public DbSet<ApplicationClients> ApplicationClients { get; set; }

    public DbSet<UserLoginProviders> UserLoginProviders { get; set; }

    public DbSet<Sites> Sites { get; set; }

    public DbSet<Channels> Channels { get; set; }

    public DbSet<Goods.Goods> Goods { get; set; }

    public DbSet<GoodsSKU> GoodsSKU { get; set; }

    public DbSet<GoodsCollect> GoodsCollect { get; set; }

    public ShopDbContext(DbContextOptions<ShopDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Money is kept to the cent.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties<decimal>().HavePrecision(18, 2);
    }
}
