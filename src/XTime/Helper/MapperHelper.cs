using System.Collections.Concurrent;
using AutoMapper;

namespace QuaviNia.XTime.Helper;

/// <summary>
/// Copies an object into a new one of another type by member names, without a profile.
/// </summary>
public static class MapperHelper
{
    private static readonly ConcurrentDictionary<(Type, Type), IMapper> Mappers = new();

    public static TDestination Map<TSource, TDestination>(TSource source) =>
        Mappers.GetOrAdd((typeof(TSource), typeof(TDestination)), _ => new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()).CreateMapper())
            .Map<TSource, TDestination>(source);
}
