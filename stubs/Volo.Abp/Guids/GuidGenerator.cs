// Stand-in for ABP's Volo.Abp.Guids (package not served): the id generator the application services use.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    /// <summary>Hands out random (version 4) ids.</summary>
    public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}
