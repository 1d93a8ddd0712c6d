/*
 * Sends one prompt to a local model server's generate endpoint over HTTP and returns the reply
 * text. AskAsync folds the optional system prompt into the same prompt string and posts a
 * non-streaming request. It turns unreachable-server failures and empty replies into fixed
 * messages instead of throwing. The private records fix the JSON field names of the request and
 * the reply.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace PerkForgeAssistantLite.Core
{
    public sealed class LlmClient
    {
        private readonly HttpClient _httpClient;

        public LlmClient(string model = "phi3", string endpoint = "http://localhost:11434")
        {
            Model = model;
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(endpoint),
            };
        }

        public string Model { get; }

        public async Task<string> AskAsync(string prompt, string? systemPrompt = null, CancellationToken cancellationToken = default)
        {
            // Example: system prompt "Be brief" and prompt "hi" become "Be brief", a blank line,
            // "User request:", then "hi".
            var combinedPrompt = string.IsNullOrWhiteSpace(systemPrompt)
                ? prompt
                : $"{systemPrompt.Trim()}\n\nUser request:\n{prompt.Trim()}";

            // Streaming is off, so the whole answer comes back in one JSON body; temperature and
            // context size are fixed for every call.
            var request = new OllamaGenerateRequest(Model, combinedPrompt, false, new OllamaOptions(0.2, 2048));

            // Non-success status codes, cancellation and timeouts all yield the unreachable
            // message, which ChecklistTool detects by its prefix. Other errors, such as a
            // malformed body, propagate to the caller.
            try
            {
                using var response = await _httpClient.PostAsJsonAsync("/api/generate", request, cancellationToken);
                response.EnsureSuccessStatusCode();
                var result = await response.Content.ReadFromJsonAsync<OllamaGenerateResponse>(cancellationToken);
                return string.IsNullOrWhiteSpace(result?.Response)
                    ? "The local model returned an empty response."
                    : result.Response.Trim();
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
                return "Ollama is not reachable at http://localhost:11434. Start Ollama and pull a small model such as phi3, then try again.";
            }
        }

        private sealed record OllamaGenerateRequest(
            [property: JsonPropertyName("model")] string Model,
            [property: JsonPropertyName("prompt")] string Prompt,
            [property: JsonPropertyName("stream")] bool Stream,
            [property: JsonPropertyName("options")] OllamaOptions Options);

        private sealed record OllamaOptions(
            [property: JsonPropertyName("temperature")] double Temperature,
            [property: JsonPropertyName("num_ctx")] int ContextWindow);

        private sealed record OllamaGenerateResponse(
            [property: JsonPropertyName("response")] string Response);
    }
}
