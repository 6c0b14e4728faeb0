using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.Shop.EntityFrameworkCore;
using QuaviNia.XTime.Shop.Example;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Dto;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;
using Volo.Abp.Identity;
using Volo.Abp;
using Volo.Abp.Security.Claims;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Tests;

/// <summary>
/// Boots the example's module once per run against a fresh shop_test database.
/// </summary>
public sealed class ShopFixture : IAsyncLifetime
{
    private IAbpApplicationWithInternalServiceProvider _application;

    public IServiceProvider Services => _application.ServiceProvider;

    /// <summary>The key pair this run signs the mall's callbacks with; its public half is the PUBLIC_KEY setting.</summary>
    public RSA LinkedMallKey { get; } = RSA.Create(2048);

    /// <summary>The stand-in mall of this run (a mall's stock and trades outlive a run otherwise).</summary>
    private readonly string _linkedMallEndpoint = "linkedmall.standin.test-" + Guid.NewGuid().ToString("N")[..12];

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
        var settings = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").AddEnvironmentVariables().Build();
        var configuration = new ConfigurationBuilder()
            .AddConfiguration(settings)
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Default"] = settings.GetConnectionString("Test"),
                ["LinkedMallConfig:Endpoint"] = _linkedMallEndpoint,
                ["LinkedMallConfig:PUBLIC_KEY"] = Convert.ToBase64String(LinkedMallKey.ExportSubjectPublicKeyInfo())
            })
            .Build();
        _application = await AbpApplicationFactory.CreateAsync<ShopExampleModule>(options => options.Services.ReplaceConfiguration(configuration));
        await _application.InitializeAsync();
        using var scope = _application.ServiceProvider.CreateScope();
        var database = scope.ServiceProvider.GetRequiredService<ShopDbContext>().Database;
        await database.EnsureDeletedAsync();
        await database.EnsureCreatedAsync();
    }

    public async Task DisposeAsync()
    {
        File.Delete(Path.Combine(Path.GetTempPath(), "linkedmall-standin", _linkedMallEndpoint + ".json"));
        await _application.ShutdownAsync();
        _application.Dispose();
    }

    /// <summary>Makes the user (null: nobody), of the tenant if one is given, the caller until the result is disposed.</summary>
    public IDisposable SignIn(Guid? userId, Guid? tenantId = null)
    {
        var claims = (userId.HasValue ? new[] { new Claim(AbpClaimTypes.UserId, userId.Value.ToString()) } : Array.Empty<Claim>())
            .Concat(tenantId.HasValue ? new[] { new Claim(AbpClaimTypes.TenantId, tenantId.Value.ToString()) } : Array.Empty<Claim>());
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, userId.HasValue ? "test" : null));
        return Services.GetRequiredService<ICurrentPrincipalAccessor>().Change(principal);
    }

    /// <summary>Resolves a service as the example does, so that its interceptors run.</summary>
    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>A new site with a code of its own; no job creates sites.</summary>
    public async Task<string> CreateSiteAsync()
    {
        var code = "site-" + Guid.NewGuid().ToString("N")[..12];
        await InsertAsync(new Sites { Code = code });
        return code;
    }

    /// <summary>Saves rows that no job of the area creates, through their repository.</summary>
    public async Task InsertAsync<TEntity>(params TEntity[] entities) where TEntity : class
    {
        using var unitOfWork = Get<IUnitOfWorkManager>().Begin();
        foreach (var entity in entities)
        {
            await Get<IRepository<TEntity>>().InsertAsync(entity);
        }

        await unitOfWork.CompleteAsync();
    }

    /// <summary>Saves a seeded row the test changed, through its repository.</summary>
    public async Task UpdateAsync<TEntity>(TEntity entity) where TEntity : class
    {
        using var unitOfWork = Get<IUnitOfWorkManager>().Begin();
        await Get<IRepository<TEntity>>().UpdateAsync(entity);
        await unitOfWork.CompleteAsync();
    }

    /// <summary>
    /// A user of a WeChat app client (identity login, openid, commission) with an income of 100 who asks to withdraw 50
    /// of their commission through the app; the withdrawal's id.
    /// </summary>
    public async Task<(Guid UserId, string Site, Guid WithdrawalId)> RequestWithdrawalAsync(string openid)
    {
        var (userId, applicationId, clientId, loginId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        var site = await CreateSiteAsync();
        await InsertAsync(new Domain.Users.Users(userId) { Name = "张三" });
        await InsertAsync(new Applications(applicationId));
        await InsertAsync(new ApplicationClients(clientId) { ApplicationId = applicationId });
        await InsertAsync(new UserLoginProviders(loginId) { ApplicationClientId = clientId, Openid = openid, UnionId = "u-" + openid });
        var identityUser = new IdentityUser(userId);
        identityUser.Logins.Add(new IdentityUserLogin { UserId = userId, LoginProvider = clientId.ToString(), ProviderKey = loginId.ToString() });
        await InsertAsync(identityUser);
        await InsertAsync(new UserCommissions { UserId = userId, SiteCode = site });

        using var _ = SignIn(userId);
        var app = Get<IUserCapitalAccountsAppService>();
        await app.UserCapitalAccountsMovableFunctionAsync(new UserCapitalAccountsMovableRequestDto { UserId = userId, SiteCode = site, Capital = 100M });
        Assert.True((await app.UserWithdrawalAsync(new UserWithdrawalRequestDto { Amount = 50M, ClientId = clientId, SiteCode = site, WithdrawalType = WithdrawalType.Commission })).Result);
        var withdrawal = (await ListAsync<UserWithdrawal>(x => x.UserId == userId)).Single();
        return (userId, site, withdrawal.Id);
    }

    /// <summary>Reads rows in a unit of work of their own.</summary>
    public async Task<List<TEntity>> ListAsync<TEntity>(System.Linq.Expressions.Expression<Func<TEntity, bool>> predicate) where TEntity : class
    {
        using var unitOfWork = Get<IUnitOfWorkManager>().Begin();
        var list = await Get<IRepository<TEntity>>().GetListAsync(predicate);
        await unitOfWork.CompleteAsync();
        return list;
    }
}

[CollectionDefinition(nameof(ShopCollection))]
public class ShopCollection : ICollectionFixture<ShopFixture>
{
}
