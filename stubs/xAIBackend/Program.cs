// Stand-in for the AI backend (a server that can't be had here): answers GET /AskAI?prompt=... with a JSON string made from the prompt.
var app = WebApplication.Create(args);
app.MapGet("/AskAI", (string prompt) =>
    Results.Json($"You asked \"{prompt}\": {prompt.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length} words, {prompt.Length} characters."));
app.Run();
