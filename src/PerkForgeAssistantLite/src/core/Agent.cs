/*
 * Routes one user prompt either to a tool or to the language model. RunAsync records every
 * non-blank prompt in the memory store. It then checks command prefixes in a fixed order (search,
 * summarize, checklist), each accepted with or without a leading slash, and passes the remaining
 * text to the matching tool. Anything else goes to the model with a system prompt built from the
 * stored user name and tone. CreateDefault gives one shared LlmClient to both model-backed tools.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PerkForgeAssistantLite.Tools;

namespace PerkForgeAssistantLite.Core
{
    public sealed class Agent
    {
        private readonly LlmClient _llmClient;
        private readonly MemoryStore _memoryStore;
        private readonly FileSearchTool _fileSearchTool;
        private readonly SummarizeTool _summarizeTool;
        private readonly ChecklistTool _checklistTool;

        public Agent(
            LlmClient llmClient,
            MemoryStore memoryStore,
            FileSearchTool fileSearchTool,
            SummarizeTool summarizeTool,
            ChecklistTool checklistTool)
        {
            _llmClient = llmClient;
            _memoryStore = memoryStore;
            _fileSearchTool = fileSearchTool;
            _summarizeTool = summarizeTool;
            _checklistTool = checklistTool;
        }

        public static Agent CreateDefault(string memoryPath)
        {
            var llmClient = new LlmClient();
            var memoryStore = new MemoryStore(memoryPath);
            var fileSearchTool = new FileSearchTool();
            var summarize = new SummarizeTool(llmClient);
            var checklist = new ChecklistTool(llmClient);
            return new Agent(llmClient, memoryStore, fileSearchTool, summarize, checklist);
        }

        public async Task<string> RunAsync(string input, CancellationToken cancellationToken = default)
        {
            var prompt = input.Trim();
            if (string.IsNullOrWhiteSpace(prompt))
            {
                return "Enter a prompt or command.";
            }

            // Commands are recorded too, and the memory loaded next already lists this prompt
            // first.
            await _memoryStore.RememberTaskAsync(prompt, cancellationToken);
            var memory = await _memoryStore.LoadAsync(cancellationToken);

            // Matching is by case-insensitive prefix, so "SEARCH: C:\Work | log" is read as a
            // search with args "C:\Work | log".
            if (TryReadCommand(prompt, "/search", out var searchArgs) || TryReadCommand(prompt, "search", out searchArgs))
            {
                return await RunSearchAsync(searchArgs, cancellationToken);
            }

            if (TryReadCommand(prompt, "/summarize", out var summarizeArgs) || TryReadCommand(prompt, "summarize", out summarizeArgs))
            {
                return await _summarizeTool.SummarizeAsync(summarizeArgs, cancellationToken);
            }

            if (TryReadCommand(prompt, "/checklist", out var checklistArgs) || TryReadCommand(prompt, "checklist", out checklistArgs))
            {
                return await _checklistTool.GenerateAsync(checklistArgs, cancellationToken);
            }

            var systemPrompt =
                $"You are PerkForge Assistant Lite, a local-first desktop demo agent. User name: {memory.UserName}. Preferred tone: {memory.PreferredTone}. Keep answers concise and practical.";
            return await _llmClient.AskAsync(prompt, systemPrompt, cancellationToken);
        }

        private async Task<string> RunSearchAsync(string args, CancellationToken cancellationToken)
        {
            // Splits at the first '|' only and drops blank pieces. "C:\Work | a|b" gives "C:\Work"
            // and "a|b", while "C:\Work |" gives one piece and the usage hint.
            var parts = args.Split('|', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length != 2)
            {
                return "Use search like this: /search C:\\Projects | keyword";
            }

            var matches = await _fileSearchTool.SearchAsync(parts[0], parts[1], cancellationToken);
            // Tool-side input errors arrive as a one-item list, so they are shown as the result
            // text instead of "No matching files found."
            return matches.Count == 0
                ? "No matching files found."
                : string.Join(Environment.NewLine, matches);
        }

        private static bool TryReadCommand(string input, string command, out string args)
        {
            args = string.Empty;
            if (!input.StartsWith(command, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Strips the command word plus any leading colons, spaces or tabs, so "/checklist:
            // pack" yields "pack". Args may be empty, and each tool answers that with its own
            // hint.
            args = input[command.Length..].TrimStart(':', ' ', '\t');
            return true;
        }
    }
}
