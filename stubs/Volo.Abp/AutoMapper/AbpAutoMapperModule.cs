// Stand-in for ABP's Volo.Abp.ObjectMapping and Volo.Abp.AutoMapper (packages not served): IObjectMapper over
// AutoMapper 14, with the profiles of the assemblies that modules add through AbpAutoMapperOptions.AddMaps.
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }

    /// <summary>The mapper bound to a context type (a module), as registered by AddAutoMapperObjectMapper.</summary>
    public interface IObjectMapper<TContext> : IObjectMapper
    {
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        internal List<(Assembly Assembly, bool Validate)> Assemblies { get; } = new();

        /// <summary>Adds every AutoMapper profile in the module's assembly; validate checks that each maps all destination members.</summary>
        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add((typeof(TModule).Assembly, validate));
        }
    }

    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Every map goes straight to AutoMapper, unlike ABP's object mapper, which first uses a
        /// registered IObjectMapper&lt;TSource, TDestination&gt; for the pair if there is one.
        /// </summary>
        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }

    public class AutoMapperObjectMapper<TContext> : AutoMapperObjectMapper, IObjectMapper<TContext>
    {
        public AutoMapperObjectMapper(IMapper mapper) : base(mapper)
        {
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton(provider => CreateConfiguration(provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value));
            context.Services.AddSingleton<IMapper>(provider => provider.GetRequiredService<MapperConfiguration>().CreateMapper(provider.GetService));
            context.Services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();
        }

        private static MapperConfiguration CreateConfiguration(AbpAutoMapperOptions options)
        {
            var validated = options.Assemblies.Where(x => x.Validate).Select(x => x.Assembly).ToArray();
            if (validated.Length > 0)
            {
                new MapperConfiguration(expression => expression.AddMaps(validated)).AssertConfigurationIsValid();
            }

            var configuration = new MapperConfiguration(expression => expression.AddMaps(options.Assemblies.Select(x => x.Assembly)));
            return configuration;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpAutoMapperServiceCollectionExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.AddTransient<IObjectMapper<TContext>, AutoMapperObjectMapper<TContext>>();
    }
}
