// Stand-in for every external service the app talks to (GitHub sign-in and REST, GitHub Models,
// Pocket AI, Jira Cloud, Wiz, the licence and update server). It binds to 127.0.0.1 only and
// reads its data from the JSON files in data/. Not the real services: see README.md.
using AiManagerPipeline.Stubs;

var url = args.FirstOrDefault(a => a.StartsWith("--urls=", StringComparison.Ordinal))?["--urls=".Length..]
    ?? "http://127.0.0.1:5080";
var app = StubServer.Build(url);
app.Run();
