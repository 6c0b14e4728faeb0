using System.Collections.Concurrent;
using AutoMapper;
using QuaviNia.XTime.Common.Helper.ObjectHelp;

namespace QuaviNia.XTime.Helper;

/// <summary>
/// Copies an object into a new one of another type by member names, without a profile; ids stored as text joined by
/// "," (none when empty) read as a list.
/// </summary>
public static class MapperHelper
{
    private static readonly ConcurrentDictionary<(Type, Type), IMapper> Mappers = new();

    public static TDestination Map<TSource, TDestination>(TSource source) =>
        Mappers.GetOrAdd((typeof(TSource), typeof(TDestination)), _ => new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<string, List<Guid>>().ConvertUsing(text => ObjectHelper.StringToArray(text).Select(Guid.Parse).ToList());
            cfg.CreateMap<TSource, TDestination>();
        }).CreateMapper())
            .Map<TSource, TDestination>(source);
}
