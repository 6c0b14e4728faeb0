// Stand-in for the host container's part of ABP (Volo.Abp.Autofac and Volo.Abp.Castle.Core are not served).
// After every module has configured its services, each registration whose implementation type collects
// interceptors through Volo.Abp.Core's OnRegistered is served, for its interface service types, as a Castle
// DynamicProxy that runs those interceptors; ApplicationService instances get their LazyServiceProvider.
using Castle.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.DynamicProxy;
using Volo.Abp.Modularity;
using Volo.Abp.Threading;

namespace Volo.Abp.Castle
{
    public class AbpCastleCoreModule : AbpModule
    {
        private const string LazyServiceProviderProperty = "LazyServiceProvider";
        private static readonly ProxyGenerator ProxyGenerator = new();

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            var registrationActions = services.GetRegistrationActionList();
            for (var i = 0; i < services.Count; i++)
            {
                var descriptor = services[i];
                if (descriptor.IsKeyedService || descriptor.ImplementationType == null || descriptor.ImplementationType.IsGenericTypeDefinition)
                {
                    continue;
                }

                var registered = new OnServiceRegistredContext(descriptor.ServiceType, descriptor.ImplementationType, null);
                foreach (var action in registrationActions)
                {
                    action(registered);
                }

                // Only services registered by an interface get a proxy, unlike ABP under Autofac,
                // which also makes class proxies that intercept the virtual methods of services
                // registered by their class.
                var interceptorTypes = descriptor.ServiceType.IsInterface ? registered.Interceptors.ToArray() : Array.Empty<Type>();
                // LazyServiceProvider is the only property this stub injects, unlike ABP with
                // Autofac, which autowires the other public settable properties of services from
                // module assemblies too.
                var injectsLazyProvider = descriptor.ImplementationType.GetProperty(LazyServiceProviderProperty)?.PropertyType == typeof(IAbpLazyServiceProvider);
                if (interceptorTypes.Length == 0 && !injectsLazyProvider)
                {
                    continue;
                }

                services[i] = ServiceDescriptor.Describe(descriptor.ServiceType, provider => Create(provider, descriptor, injectsLazyProvider, interceptorTypes), descriptor.Lifetime);
            }
        }

        private static object Create(IServiceProvider provider, ServiceDescriptor descriptor, bool injectsLazyProvider, Type[] interceptorTypes)
        {
            var target = ActivatorUtilities.CreateInstance(provider, descriptor.ImplementationType);
            if (injectsLazyProvider)
            {
                descriptor.ImplementationType.GetProperty(LazyServiceProviderProperty)!.SetValue(target, provider.GetRequiredService<IAbpLazyServiceProvider>());
            }

            if (interceptorTypes.Length == 0)
            {
                return target;
            }

            var interceptors = interceptorTypes
                .Select(type => (IInterceptor)new AsyncDeterminationInterceptor(new AbpInterceptorAdapter((IAbpInterceptor)provider.GetRequiredService(type))))
                .ToArray();
            return ProxyGenerator.CreateInterfaceProxyWithTarget(descriptor.ServiceType, target, interceptors);
        }
    }

    /// <summary>Runs one ABP interceptor as a Castle async interceptor.</summary>
    internal sealed class AbpInterceptorAdapter : IAsyncInterceptor
    {
        private readonly IAbpInterceptor _interceptor;

        public AbpInterceptorAdapter(IAbpInterceptor interceptor)
        {
            _interceptor = interceptor;
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            var proceed = invocation.CaptureProceedInfo();
            var abpInvocation = new AbpMethodInvocation(invocation, () =>
            {
                proceed.Invoke();
                return Task.FromResult(invocation.ReturnValue);
            });
            AsyncHelper.RunSync(() => _interceptor.InterceptAsync(abpInvocation));
            invocation.ReturnValue = abpInvocation.ReturnValue;
        }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            invocation.ReturnValue = RunAsync(invocation, invocation.CaptureProceedInfo());
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            invocation.ReturnValue = RunAsync<TResult>(invocation, invocation.CaptureProceedInfo());
        }

        private async Task RunAsync(IInvocation invocation, IInvocationProceedInfo proceed)
        {
            await _interceptor.InterceptAsync(new AbpMethodInvocation(invocation, async () =>
            {
                proceed.Invoke();
                await (Task)invocation.ReturnValue;
                return null;
            }));
        }

        private async Task<TResult> RunAsync<TResult>(IInvocation invocation, IInvocationProceedInfo proceed)
        {
            var abpInvocation = new AbpMethodInvocation(invocation, async () =>
            {
                proceed.Invoke();
                return await (Task<TResult>)invocation.ReturnValue;
            });
            await _interceptor.InterceptAsync(abpInvocation);
            return (TResult)abpInvocation.ReturnValue;
        }
    }

    internal sealed class AbpMethodInvocation : IAbpMethodInvocation
    {
        private readonly IInvocation _invocation;
        private readonly Func<Task<object>> _proceed;

        public AbpMethodInvocation(IInvocation invocation, Func<Task<object>> proceed)
        {
            _invocation = invocation;
            _proceed = proceed;
        }

        public object[] Arguments => _invocation.Arguments;

        public IReadOnlyDictionary<string, object> ArgumentsDictionary =>
            _invocation.Method.GetParameters().Select((parameter, index) => (parameter.Name, Value: _invocation.Arguments[index])).ToDictionary(x => x.Name, x => x.Value);

        public Type[] GenericArguments => _invocation.GenericArguments;

        public object TargetObject => _invocation.InvocationTarget;

        /// <summary>The implementing class's method, so that its attributes are seen.</summary>
        public System.Reflection.MethodInfo Method => _invocation.MethodInvocationTarget;

        public object ReturnValue { get; set; }

        public async Task ProceedAsync()
        {
            ReturnValue = await _proceed();
        }
    }
}
