// Stand-in for ABP's Volo.Abp.Security claims access and Volo.Abp.Users current user (packages not served):
// the host sets the ClaimsPrincipal with ICurrentPrincipalAccessor.Change; ICurrentUser reads it.
using System.Security.Claims;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Security.Claims
{
    public static class AbpClaimTypes
    {
        public const string UserId = ClaimTypes.NameIdentifier;
        public const string TenantId = "tenantid";
        public const string Name = "given_name";
    }

    public interface ICurrentPrincipalAccessor
    {
        ClaimsPrincipal Principal { get; }

        /// <summary>Makes the principal current for the calling flow until the result is disposed.</summary>
        IDisposable Change(ClaimsPrincipal principal);
    }

    public class CurrentPrincipalAccessor : ICurrentPrincipalAccessor, ISingletonDependency
    {
        private readonly AsyncLocal<ClaimsPrincipal> _principal = new();

        public ClaimsPrincipal Principal => _principal.Value;

        public IDisposable Change(ClaimsPrincipal principal)
        {
            var previous = _principal.Value;
            _principal.Value = principal;
            return new DisposeAction(() => _principal.Value = previous);
        }
    }

    public static class ClaimsPrincipalGuidExtensions
    {
        /// <summary>The Guid value of the first claim of the type, or null when it is missing or no Guid.</summary>
        public static Guid? FindGuid(this ClaimsPrincipal principal, string claimType)
        {
            var value = principal?.FindFirst(claimType)?.Value;
            return Guid.TryParse(value, out var id) ? id : null;
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }
        Guid? Id { get; }
        /// <summary>The user's given name, or null when the principal carries none.</summary>
        string Name { get; }
    }

    public class CurrentUser : ICurrentUser, ITransientDependency
    {
        private readonly ICurrentPrincipalAccessor _principalAccessor;

        public CurrentUser(ICurrentPrincipalAccessor principalAccessor)
        {
            _principalAccessor = principalAccessor;
        }

        public bool IsAuthenticated => Id.HasValue;

        public Guid? Id => _principalAccessor.Principal.FindGuid(AbpClaimTypes.UserId);

        public string Name => _principalAccessor.Principal?.FindFirst(AbpClaimTypes.Name)?.Value;
    }

    public static class CurrentUserExtensions
    {
        /// <summary>The signed-in user's id; throws AbpException when no one is signed in.</summary>
        public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id ?? throw new AbpException("No user is signed in.");
    }
}
