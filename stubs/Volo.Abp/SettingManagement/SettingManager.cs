// Stand-in for Volo.Abp.SettingManagement (not served): the setting manager, reading each setting from the
// application's configuration section "Settings".
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        /// <summary>The setting's value, or null when it is not set.</summary>
        Task<string> GetOrNullAsync(string name);
    }

    public class SettingManager : ISettingManager, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public SettingManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<string> GetOrNullAsync(string name) => Task.FromResult(_configuration["Settings:" + name]);
    }
}
