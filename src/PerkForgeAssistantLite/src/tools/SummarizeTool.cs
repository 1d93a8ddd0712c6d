/*
 * Wraps text in a three-bullet summary request for the model, or returns a hint when the input is
 * blank.
 */
using System.Threading;
using System.Threading.Tasks;
using PerkForgeAssistantLite.Core;

namespace PerkForgeAssistantLite.Tools
{
    public sealed class SummarizeTool
    {
        private readonly LlmClient _llmClient;

        public SummarizeTool(LlmClient llmClient)
        {
            _llmClient = llmClient;
        }

        public Task<string> SummarizeAsync(string text, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return Task.FromResult("Paste text after /summarize.");
            }

            var prompt = $"Summarize this text in 3 concise bullets:\n\n{text.Trim()}";
            // Returns AskAsync's task directly without awaiting it, so its fixed failure messages
            // reach the caller unchanged.
            return _llmClient.AskAsync(prompt, "You summarize text clearly without adding facts.", cancellationToken);
        }
    }
}
