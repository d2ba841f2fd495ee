using System.Collections.Concurrent;

namespace AiManagerPipeline.Core.Projects;
