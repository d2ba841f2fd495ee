using System.Text.Json;

namespace AiManagerPipeline.Core.History;
