using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;
