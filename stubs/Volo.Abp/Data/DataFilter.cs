// Stand-in for ABP's Volo.Abp.Data filters (package not served): every filter is on until a caller disables it
// for its flow; AbpDbContext reads the state in its query filters.
using System.Collections.Concurrent;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Data
{
    public interface IDataFilter
    {
        bool IsEnabled<TFilter>() where TFilter : class;

        IDisposable Disable<TFilter>() where TFilter : class;
    }

    public class DataFilter : IDataFilter, ISingletonDependency
    {
        private readonly ConcurrentDictionary<Type, AsyncLocal<bool?>> _states = new();

        public bool IsEnabled<TFilter>() where TFilter : class => State<TFilter>().Value ?? true;

        public IDisposable Disable<TFilter>() where TFilter : class
        {
            var state = State<TFilter>();
            var previous = state.Value;
            state.Value = false;
            return new DisposeAction(() => state.Value = previous);
        }

        private AsyncLocal<bool?> State<TFilter>() => _states.GetOrAdd(typeof(TFilter), _ => new AsyncLocal<bool?>());
    }
}
