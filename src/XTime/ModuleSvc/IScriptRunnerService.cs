using Volo.Abp.DependencyInjection;

namespace QuaviNia.XTime.ModuleSvc;

/// <summary>
/// The module service that runs scripts; the admin goods service holds one.
/// </summary>
public interface IScriptRunnerService
{
}

public class ScriptRunnerService : IScriptRunnerService, ITransientDependency
{
}
