using AiManagerPipeline.Core.Autonomy;
using AiManagerPipeline.Core.Files;
using AiManagerPipeline.Core.Git;
using AiManagerPipeline.Core.Settings;
using AiManagerPipeline.Core.Telemetry;

namespace AiManagerPipeline.Core.Projects;
