namespace AiManagerPipeline.Core.History;
