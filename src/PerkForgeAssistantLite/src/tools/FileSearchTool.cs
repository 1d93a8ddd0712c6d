/*
 * Finds files whose names contain a keyword, ignoring case, by walking a directory tree
 * depth-first. The walk runs synchronously and its result is wrapped in an already completed task.
 * Input problems come back as one message in the list instead of as an error, and results stop at
 * 50 paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PerkForgeAssistantLite.Tools
{
    public sealed class FileSearchTool
    {
        public Task<IReadOnlyList<string>> SearchAsync(string directory, string keyword, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return Task.FromResult<IReadOnlyList<string>>(new[] { $"Directory not found: {directory}" });
            }

            if (string.IsNullOrWhiteSpace(keyword))
            {
                return Task.FromResult<IReadOnlyList<string>>(new[] { "Enter a filename keyword." });
            }

            var matches = new List<string>();
            SearchDirectory(directory, keyword, matches, cancellationToken);
            return Task.FromResult<IReadOnlyList<string>>(matches.Take(50).ToList());
        }

        private static void SearchDirectory(
            string directory,
            string keyword,
            List<string> matches,
            CancellationToken cancellationToken)
        {
            // The 50 cap is checked here on entry and again before each file, so the recursion
            // stops early. Cancellation is checked only here and ends the walk with partial
            // results.
            if (matches.Count >= 50 || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A directory that is denied or fails is skipped silently, and any matches already
            // added from it are kept.
            try
            {
                foreach (var file in Directory.EnumerateFiles(directory))
                {
                    if (matches.Count >= 50)
                    {
                        return;
                    }

                    var fileName = Path.GetFileName(file);
                    if (fileName.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        matches.Add(file);
                    }
                }

                // Each directory's own files are added before its subdirectories are visited.
                foreach (var subDirectory in Directory.EnumerateDirectories(directory))
                {
                    SearchDirectory(subDirectory, keyword, matches, cancellationToken);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }
    }
}
