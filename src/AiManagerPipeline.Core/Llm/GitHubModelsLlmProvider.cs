using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using AiManagerPipeline.Core.Settings;

namespace AiManagerPipeline.Core.Llm;

/// <summary>
/// GitHub Models chat completions with the signed-in session's token when it holds the models scope,
/// else the GitHub token in the settings. A missing token or a failed call gives a degraded result
/// carrying the reason rather than an exception, so the page can show it.
/// </summary>
public sealed class GitHubModelsLlmProvider : ILlmProvider
{
    // One client for every provider: the factory builds a new provider for each page that calls it.
    private static readonly HttpClient Http = new();

    private readonly AppSettings _settings;
    private readonly string _token;

    public GitHubModelsLlmProvider(AppSettings settings, string? sessionToken)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _token = string.IsNullOrWhiteSpace(sessionToken) ? settings.GitHubToken : sessionToken;
    }

    public string Name => "github-models";

    public bool IsAvailable => !string.IsNullOrWhiteSpace(_token);

    public async Task<LlmResult> CompleteAsync(IReadOnlyList<LlmMessage> messages, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(messages);
        if (!IsAvailable)
        {
            return Degraded("No GitHub token set. Connect GitHub first.");
        }

        var failure = string.Empty;
        try
        {
            foreach (var model in CandidateModels())
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, _settings.GitHubModelsEndpoint)
                {
                    Content = JsonContent.Create(new ChatRequest(model, messages.Select(m => new ChatMessage(m.Role, m.Content)).ToList())),
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token.Trim());

                using var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // An HTTP error moves on to the next candidate; the last failure is the one shown.
                    failure = $"{model}: HTTP {(int)response.StatusCode} {await ReadErrorAsync(response, cancellationToken).ConfigureAwait(false)}";
                    continue;
                }

                var body = await response.Content.ReadFromJsonAsync<ChatResponse>(cancellationToken).ConfigureAwait(false);
                var content = body?.Choices?.FirstOrDefault()?.Message?.Content;
                if (body is null || content is null)
                {
                    return Degraded($"{model}: the response held no message.");
                }

                return new LlmResult(
                    content,
                    Name,
                    IsDegraded: false,
                    PromptTokens: body.Usage?.PromptTokens ?? 0,
                    CompletionTokens: body.Usage?.CompletionTokens ?? 0,
                    Model: string.IsNullOrWhiteSpace(body.Model) ? model : body.Model);
            }
        }
        catch (HttpRequestException ex)
        {
            return Degraded("Network error: " + ex.Message);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return Degraded("Request timed out.");
        }
        catch (JsonException ex)
        {
            return Degraded("Unreadable response: " + ex.Message);
        }

        return Degraded(failure);
    }

    /// <summary>The models to try in order, per the user's model selection.</summary>
    private IEnumerable<string> CandidateModels()
    {
        switch (_settings.ModelSelection)
        {
            case ModelSelectionMode.Manual:
                yield return _settings.LlmModel;
                break;
            case ModelSelectionMode.Preferred:
                // The configured model is the fallback when the preferred one fails.
                if (!string.IsNullOrWhiteSpace(_settings.PreferredModel)
                    && !string.Equals(_settings.PreferredModel.Trim(), _settings.LlmModel, StringComparison.OrdinalIgnoreCase))
                {
                    yield return _settings.PreferredModel.Trim();
                }

                yield return _settings.LlmModel;
                break;
            default:
                yield return AppSettings.DefaultLlmModel;
                break;
        }
    }

    private LlmResult Degraded(string message) => new("[github-models] " + message, Name, IsDegraded: true);

    /// <summary>The error message of an OpenAI-style error body, or the raw body when it has none.</summary>
    private static async Task<string> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using var doc = JsonDocument.Parse(text);
            if (doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("error", out var error)
                && error.ValueKind == JsonValueKind.Object
                && error.TryGetProperty("message", out var message))
            {
                return message.ToString();
            }
        }
        catch (JsonException)
        {
            // Not JSON (e.g. a proxy's HTML page): the raw text is shown instead.
        }

        return text;
    }

    private sealed record ChatRequest(
        [property: JsonPropertyName("model")] string Model,
        [property: JsonPropertyName("messages")] IReadOnlyList<ChatMessage> Messages);

    private sealed record ChatMessage(
        [property: JsonPropertyName("role")] string Role,
        [property: JsonPropertyName("content")] string Content);

    private sealed class ChatResponse
    {
        [JsonPropertyName("model")]
        public string? Model { get; set; }

        [JsonPropertyName("choices")]
        public List<ChatChoice>? Choices { get; set; }

        [JsonPropertyName("usage")]
        public ChatUsage? Usage { get; set; }
    }

    private sealed class ChatChoice
    {
        [JsonPropertyName("message")]
        public ChatMessage? Message { get; set; }
    }

    private sealed class ChatUsage
    {
        [JsonPropertyName("prompt_tokens")]
        public int PromptTokens { get; set; }

        [JsonPropertyName("completion_tokens")]
        public int CompletionTokens { get; set; }
    }
}
