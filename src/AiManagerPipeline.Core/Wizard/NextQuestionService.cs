using System.Text.Json;
using System.Text.Json.Serialization;
using AiManagerPipeline.Core.Agents;
using AiManagerPipeline.Core.Auth;
using AiManagerPipeline.Core.Interview;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;
using AiManagerPipeline.Core.Projects;

namespace AiManagerPipeline.Core.Wizard;
