namespace AiManagerPipeline.Core.Harness;
