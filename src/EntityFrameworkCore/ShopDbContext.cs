using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.EntityFrameworkCore;

/// <summary>
/// Every entity of the shop and the parts of the Site module it reads, on MariaDB.
/// </summary>
public class ShopDbContext : AbpDbContext<ShopDbContext>
{
    public DbSet<UserAddresses> UserAddresses { get; set; }

    public DbSet<UserInvoiceTitles> UserInvoiceTitles { get; set; }

    public DbSet<UserPoints> UserPoints { get; set; }

    public DbSet<Domain.Users.Users> Users { get; set; }

    public DbSet<Sites> Sites { get; set; }

    public ShopDbContext(DbContextOptions<ShopDbContext> options) : base(options)
    {
    }
}
