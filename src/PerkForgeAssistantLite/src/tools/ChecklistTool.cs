/*
 * Asks the model for a step-by-step checklist and substitutes a fixed five-step list when the
 * model server cannot be reached.
 */
using System.Threading;
using System.Threading.Tasks;
using PerkForgeAssistantLite.Core;

namespace PerkForgeAssistantLite.Tools
{
    public sealed class ChecklistTool
    {
        private readonly LlmClient _llmClient;

        public ChecklistTool(LlmClient llmClient)
        {
            _llmClient = llmClient;
        }

        public async Task<string> GenerateAsync(string task, CancellationToken cancellationToken = default)
        {
            // Blank or missing task text returns a hint without calling the model.
            if (string.IsNullOrWhiteSpace(task))
            {
                return "Describe a task after /checklist.";
            }

            var prompt = $"Create a practical step-by-step checklist for this task:\n\n{task.Trim()}";
            var answer = await _llmClient.AskAsync(prompt, "Return only a concise checklist.", cancellationToken);
            // Detection depends on the exact opening words of LlmClient's unreachable message, and
            // changing that text there disables this fallback. Other replies, including the
            // empty-response message, pass through unchanged.
            return answer.StartsWith("Ollama is not reachable", System.StringComparison.OrdinalIgnoreCase)
                ? string.Join(
                    System.Environment.NewLine,
                    "1. Clarify the desired outcome.",
                    "2. Gather the required files, tools, or context.",
                    "3. Break the work into small steps.",
                    "4. Complete the highest-risk step first.",
                    "5. Verify the result and document next actions.")
                : answer;
        }
    }
}
