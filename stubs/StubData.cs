// Part of the stand-in program for the app's external services (see Program.cs).
using System.Text.Json.Nodes;

namespace AiManagerPipeline.Stubs;

/// <summary>Reads the stand-in's data files (data/&lt;name&gt;.json) once, on first use.</summary>
public sealed class StubData
{
    private readonly string _directory;
    private readonly Dictionary<string, JsonNode> _cache = new(StringComparer.Ordinal);

    public StubData(string directory) => _directory = directory;

    /// <summary>The parsed content of <c>data/&lt;name&gt;.json</c>.</summary>
    public JsonNode Get(string name)
    {
        lock (_cache)
        {
            if (!_cache.TryGetValue(name, out var node))
            {
                node = JsonNode.Parse(File.ReadAllText(Path.Combine(_directory, name + ".json")))
                    ?? throw new InvalidDataException($"data/{name}.json is empty.");
                _cache[name] = node;
            }

            // A copy per caller: JsonNode is not safe to read from several requests at once.
            return node.DeepClone();
        }
    }
}
