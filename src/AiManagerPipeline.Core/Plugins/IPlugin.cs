/*
 * Plugin contract: a name, a synchronous Initialize, and ExecuteAsync taking a PluginContext.
 */
using System.Threading.Tasks;

namespace AiManagerPipeline.Core.Plugins;

public interface IPlugin
{
    string Name { get; }

    void Initialize();

    Task ExecuteAsync(PluginContext context);
}
