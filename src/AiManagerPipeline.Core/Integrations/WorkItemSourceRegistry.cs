using System.Collections.Concurrent;
using System.Text.Json;

namespace AiManagerPipeline.Core.Integrations;
