/*
 * Persisted name, tone and recent prompts; initializers supply defaults for new files and missing
 * JSON fields.
 */
using System.Collections.Generic;

namespace PerkForgeAssistantLite.Core
{
    public sealed class AssistantMemory
    {
        public string UserName { get; set; } = "Portfolio Visitor";

        public string PreferredTone { get; set; } = "clear, concise, practical";

        public List<string> LastTasks { get; set; } = new();
    }
}
