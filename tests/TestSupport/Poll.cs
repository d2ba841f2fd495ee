namespace AiManagerPipeline.Tests.TestSupport;

/// <summary>Waits for what an async void command sets: its caller has no task to await.</summary>
internal static class Poll
{
    /// <summary>Polls the condition every 50 ms for at most 15 seconds and says whether it came true.</summary>
    public static async Task<bool> Until(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        return condition();
    }
}
