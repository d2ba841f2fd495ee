/*
 * Three modes for choosing the model; AppSettings starts with Auto.
 */
namespace AiManagerPipeline.Core.Settings;

public enum ModelSelectionMode
{
    Auto,
    Preferred,
    Manual,
}
