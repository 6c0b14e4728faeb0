// Stand-in for ABP's Volo.Abp.Authorization (package not served): a method of a class or method marked
// [Authorize] refuses an anonymous caller unless the method is [AllowAnonymous]. There are no permissions here.
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : AbpException
    {
        public AbpAuthorizationException(string message) : base(message)
        {
        }
    }

    public class AuthorizationInterceptor : AbpInterceptor, ITransientDependency
    {
        private readonly ICurrentUser _currentUser;

        public AuthorizationInterceptor(ICurrentUser currentUser)
        {
            _currentUser = currentUser;
        }

        public override async Task InterceptAsync(IAbpMethodInvocation invocation)
        {
            // Only sign-in is checked here, and the Policy and Roles of [Authorize] are ignored,
            // unlike ABP, which checks them through the ASP.NET Core authorization service.
            if (RequiresSignIn(invocation.Method, invocation.TargetObject.GetType()) && !_currentUser.IsAuthenticated)
            {
                throw new AbpAuthorizationException($"{invocation.Method.DeclaringType?.Name}.{invocation.Method.Name} needs a signed-in caller.");
            }

            await invocation.ProceedAsync();
        }

        private static bool RequiresSignIn(MethodInfo method, Type type) =>
            !method.IsDefined(typeof(AllowAnonymousAttribute), true)
            && (method.IsDefined(typeof(AuthorizeAttribute), true) || type.IsDefined(typeof(AuthorizeAttribute), true));

        public static bool IsAuthorizationType(Type type) =>
            type.IsDefined(typeof(AuthorizeAttribute), true)
            || type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.IsDefined(typeof(AuthorizeAttribute), true));
    }

    public class AbpAuthorizationModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.OnRegistered(registered =>
            {
                if (AuthorizationInterceptor.IsAuthorizationType(registered.ImplementationType))
                {
                    registered.Interceptors.TryAdd<AuthorizationInterceptor>();
                }
            });
        }
    }
}
