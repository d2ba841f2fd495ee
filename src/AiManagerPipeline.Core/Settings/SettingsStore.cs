/*
 * Enums for theme, language and token-limit action, plus the interface that loads and saves
 * AppSettings.
 */
namespace AiManagerPipeline.Core.Settings;

public enum AppTheme
{
    Light,
    Dark,
}

public enum AppLanguage
{
    German,
    English,
}

public enum TokenLimitAction
{
    Warn,
    Block,
    Downgrade,
}

public interface ISettingsStore
{
    AppSettings Load();

    void Save(AppSettings settings);
}
