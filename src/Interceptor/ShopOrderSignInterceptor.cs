/*
 * Enforces a per-user order token when an order is created. The registrar attaches the interceptor
 * to a registered service when its implementation type has at least one instance method marked
 * with OrderSignAttribute and the type is not in DynamicProxyIgnoreTypes. The interceptor then
 * sees every call through that service's proxy. Calls to a method named CreateOrderFunctionAsync
 * must carry a "__sosign" request header, which is checked in Redis against a key built from the
 * current tenant and user, and the real method runs only if that check passes. Calls to any other
 * method pass straight through unchanged.
 */
using QuaviNia.XTime.Caching;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Shop.ComponentModel;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace QuaviNia.XTime.Shop.Interceptor
{
    /// <summary>
    /// ITransientDependency gives this interceptor a transient lifetime in ABP's container, so each
    /// resolution gets its own instance with its own injected services.
    /// </summary>
    [Authorize]
    public class ShopOrderSignInterceptor : AbpInterceptor, ITransientDependency
    {
        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILogger<ShopOrderSignInterceptor> _logger;
        /// <summary>
        /// Redis缓存
        /// </summary>
        private readonly IRedisDistributedExtension _distributedCacheExtension;
        /// <summary>
        /// http
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// 当前用户
        /// </summary>
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// 当前租户
        /// </summary>
        private readonly ICurrentTenant _currentTenant;
        public ShopOrderSignInterceptor(ILogger<ShopOrderSignInterceptor> logger, IRedisDistributedExtension distributedCacheExtension, IHttpContextAccessor httpContextAccessor,
            ICurrentUser currentUser, ICurrentTenant currentTenant)
        {
            _logger = logger;
            _distributedCacheExtension = distributedCacheExtension;
            _httpContextAccessor = httpContextAccessor;
            _currentUser = currentUser;
            _currentTenant = currentTenant;
        }

        /// <summary>
        /// 拦截器
        /// </summary>
        /// <param name="invocation"></param>
        /// <returns></returns>
        public override async Task InterceptAsync(IAbpMethodInvocation invocation)
        {
            //拦截器监控方法名称
            const string methodName = "CreateOrderFunctionAsync";
            // The match is on the method name alone, not on OrderSignAttribute, so a method with
            // this name is checked while attribute-marked methods with other names are not.
            if (invocation.Method.Name == methodName)
            {
                //当前登录人
                var userId = _currentUser.Id;
                try
                {
                    // The first argument must be a CreateShopOrderRequestDto; any other type
                    // throws InvalidCastException, which the catch below logs and rethrows.
                    var input = (CreateShopOrderRequestDto)invocation.Arguments[0];
                    // This needs a live HTTP request, since the token is read from the incoming
                    // request headers.
                    var signValues = _httpContextAccessor.HttpContext.Request.Headers["__sosign"];
                    // A missing header gives an empty string; if the header is repeated, ToString
                    // joins its values with commas, and that joined text is what gets checked.
                    var sign = signValues.Count == 0 ? string.Empty : signValues.ToString();
                    if (sign.IsNullOrEmpty())
                    {
                        _logger.LogWarning("下单令牌验证:令牌为空:" + userId);
                        throw new BusinessException("令牌验证失败");
                    }
                    // The key has the form ShopOrderSign:{tenantId}:{userId}; a null (host) tenant
                    // leaves an empty segment, giving ShopOrderSign::{userId}.
                    var signKey = "ShopOrderSign:" + _currentTenant.Id + ":" + userId;
                    var result = await _distributedCacheExtension.CheckOrderSignAsync(signKey, sign).ConfigureAwait(false);
                    // Only a result of 0 counts as a rejection; any other value lets the call
                    // through.
                    if (result == 0)
                    {
                        _logger.LogWarning("下单令牌验证:令牌验证失败:" + userId);
                        throw new BusinessException("令牌验证失败");
                    }
                    // The wrapped method runs only after both checks pass, and it runs inside the
                    // try, so its own exceptions are also logged here before being rethrown.
                    await invocation.ProceedAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "ShopOrderSignInterceptor失败");
                    // A bare throw keeps the original exception and its stack trace, so callers
                    // still receive the BusinessException for token failures.
                    throw;
                }
            }
            else
            {
                await invocation.ProceedAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// 下单签名拦截器
    /// </summary>
    public static class ShopOrderSignInterceptorRegistrar
    {
        /// <summary>
        /// 下单签名拦截器
        /// </summary>
        /// <param name="context"></param>
        public static void RegisterIfNeeded(IOnServiceRegistredContext context)
        {
            // TryAdd adds the interceptor only if it is not already in the list, so repeated calls
            // for the same registration do not stack copies.
            if (ShouldIntercept(context.ImplementationType))
            {
                context.Interceptors.TryAdd<ShopOrderSignInterceptor>();
            }
        }
        /// <summary>
        /// 下单签名拦截器
        /// </summary>
        /// <param name="type"></param>
        private static bool ShouldIntercept(Type type)
        {
            // Types listed in DynamicProxyIgnoreTypes are never proxied, even if their methods
            // carry the attribute.
            return !DynamicProxyIgnoreTypes.Contains(type) && AnyMethodHasAttribute(type);
        }
        /// <summary>
        /// 下单签名拦截器
        /// </summary>
        /// <param name="implementationType"></param>
        /// <returns></returns>
        private static bool AnyMethodHasAttribute(Type implementationType)
        {
            // Public and non-public instance methods are scanned; static methods are not, so an
            // attribute on a static method does not trigger interception.
            return implementationType
                .GetMethods(System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.Public |
                            System.Reflection.BindingFlags.NonPublic)
                .Any(HasAttribute);
        }
        /// <summary>
        /// 下单签名拦截器
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <returns></returns>
        private static bool HasAttribute(System.Reflection.MemberInfo methodInfo)
        {
            // Passing true also finds the attribute when it sits on a base-class method that this
            // method overrides.
            return methodInfo.IsDefined(typeof(OrderSignAttribute), true);
        }
    }
}
