using AiManagerPipeline.Core.Interview.Prompts;
using AiManagerPipeline.Core.Llm;
using AiManagerPipeline.Core.Models;

namespace AiManagerPipeline.Core.Interview;
