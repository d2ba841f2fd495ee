namespace AiManagerPipeline.Core.Files;
