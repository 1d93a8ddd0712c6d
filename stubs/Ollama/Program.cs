// Stand-in for the Ollama server: answers POST /api/generate with the model name and the prompt it was sent, in place of a model's reply.
var app = WebApplication.Create(args);

// Ignores stream; Ollama streams by default, this always answers one object.
app.MapPost("/api/generate", (GenerateRequest request) =>
    Results.Json(new { response = $"[{request.Model}] was asked:\n{request.Prompt}" }));

app.Run("http://localhost:11434");

internal sealed record GenerateRequest(string Model, string Prompt);
