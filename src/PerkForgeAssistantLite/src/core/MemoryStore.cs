/*
 * Keeps AssistantMemory in a single JSON file. LoadAsync writes a default file first when none
 * exists, and SaveAsync rewrites the whole file. RememberTaskAsync loads, modifies and saves the
 * memory to keep a short list of recent prompts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PerkForgeAssistantLite.Core
{
    public sealed class MemoryStore
    {
        /// <summary>
        /// Writes camelCase names but reads any casing, so hand-edited files still bind.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
        };

        private readonly string _path;

        public MemoryStore(string path)
        {
            _path = path;
        }

        public async Task<AssistantMemory> LoadAsync(CancellationToken cancellationToken = default)
        {
            await EnsureExistsAsync(cancellationToken);
            await using var stream = File.OpenRead(_path);
            var memory = await JsonSerializer.DeserializeAsync<AssistantMemory>(stream, JsonOptions, cancellationToken);
            // A file holding JSON null yields the defaults.
            return memory ?? new AssistantMemory();
        }

        public async Task SaveAsync(AssistantMemory memory, CancellationToken cancellationToken = default)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // File.Create truncates, so each save replaces the previous contents entirely.
            await using var stream = File.Create(_path);
            await JsonSerializer.SerializeAsync(stream, memory, JsonOptions, cancellationToken);
        }

        public async Task RememberTaskAsync(string task, CancellationToken cancellationToken = default)
        {
            var memory = await LoadAsync(cancellationToken);
            // Keeps the newest first, drops blanks, removes case-insensitive duplicates keeping
            // the first, and caps the list at five. ["b","a","B","c","d"] plus "A" becomes
            // ["A","b","c","d"].
            memory.LastTasks.Insert(0, task);
            memory.LastTasks = memory.LastTasks
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(5)
                .ToList();
            await SaveAsync(memory, cancellationToken);
        }

        private async Task EnsureExistsAsync(CancellationToken cancellationToken)
        {
            if (File.Exists(_path))
            {
                return;
            }

            await SaveAsync(new AssistantMemory(), cancellationToken);
        }
    }
}
