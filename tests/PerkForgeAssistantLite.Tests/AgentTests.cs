/*
 * Drives the Agent end to end through RunAsync with plain command strings, then checks the exact
 * text it returns and what it writes to the memory file. Each test gets its own temporary folder,
 * because xUnit makes a new instance per test and Dispose deletes that folder. Model calls go
 * either to a FakeOllama, whose recorded request shows the prompt the agent built, or to a port
 * where nothing listens, which exercises the agent's fallbacks.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using PerkForgeAssistantLite.Core;
using PerkForgeAssistantLite.Tools;
using Xunit;

namespace PerkForgeAssistantLite.Tests
{
    public sealed class AgentTests : IDisposable
    {
        private const string Unreachable = "Ollama is not reachable at http://localhost:11434. Start Ollama and pull a small model such as phi3, then try again.";

        private readonly string _folder = Directory.CreateTempSubdirectory("perkforge-").FullName;

        /// <summary>
        /// The memory subfolder is not created here, so the memory test only passes if the agent
        /// creates it when saving.
        /// </summary>
        private string MemoryPath => Path.Combine(_folder, "memory", "memory.json");

        // Built the way Agent.CreateDefault builds it, with the model at the given address.
        private Agent CreateAgent(string endpoint)
        {
            var llmClient = new LlmClient("phi3", endpoint);
            return new Agent(llmClient, new MemoryStore(MemoryPath), new FileSearchTool(), new SummarizeTool(llmClient), new ChecklistTool(llmClient));
        }

        /// <summary>
        /// FreePort binds and then releases a loopback port, so nothing listens at this address and
        /// each model call fails to connect.
        /// </summary>
        private Agent CreateAgentWithoutModel() => CreateAgent($"http://127.0.0.1:{FakeOllama.FreePort()}");

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task BlankPromptAsksForInput()
        {
            // Input made only of spaces and a newline counts as blank.
            Assert.Equal("Enter a prompt or command.", await Agent.CreateDefault(MemoryPath).RunAsync("  \n "));
        }

        [Fact]
        public async Task SearchListsNestedFilesWhoseNamesHoldTheKeyword()
        {
            var root = Directory.CreateDirectory(Path.Combine(_folder, "docs")).FullName;
            var deep = Directory.CreateDirectory(Path.Combine(root, "a", "b")).FullName;
            var top = Path.Combine(root, "Report.txt");
            var nested = Path.Combine(deep, "annual-REPORT.md");
            // Two names hold report in different case, one at the top and one two levels down;
            // notes.txt must be left out.
            foreach (var file in new[] { top, nested, Path.Combine(deep, "notes.txt") })
            {
                File.WriteAllText(file, "x");
            }

            var agent = Agent.CreateDefault(MemoryPath);
            // The command is accepted with and without a leading slash, and the keyword follows
            // the pipe.
            foreach (var command in new[] { $"/search {root} | report", $"search {root} | report" })
            {
                var lines = (await agent.RunAsync(command)).Split(Environment.NewLine);
                Assert.Equal(new[] { top, nested }, lines);
            }

            Assert.Equal("No matching files found.", await agent.RunAsync($"/search {root} | budget"));
            // Without the pipe and keyword, the agent answers with usage text instead of
            // searching.
            Assert.Equal("Use search like this: /search C:\\Projects | keyword", await agent.RunAsync($"/search {root}"));
            var missing = Path.Combine(_folder, "missing");
            Assert.Equal($"Directory not found: {missing}", await agent.RunAsync($"/search {missing} | report"));
        }

        [Fact]
        public async Task SummarizeSendsTheTextToPhi3AndTrimsTheReply()
        {
            // The reply has leading spaces and a trailing newline, which the agent is expected to
            // strip.
            using var model = new FakeOllama("  - The quarter went well.\n");
            var agent = CreateAgent(model.Address);

            Assert.Equal("- The quarter went well.", await agent.RunAsync("/summarize Sales rose in every region this quarter."));
            Assert.Equal("/api/generate", model.LastPath);
            Assert.Equal("phi3", model.LastRequest.GetProperty("model").GetString());
            // The fake sends one JSON object per request, which matches a body that asks for no
            // streaming.
            Assert.False(model.LastRequest.GetProperty("stream").GetBoolean());
            Assert.Contains("Sales rose in every region this quarter.", model.LastRequest.GetProperty("prompt").GetString());

            Assert.Equal("Paste text after /summarize.", await agent.RunAsync("/summarize"));
        }

        [Fact]
        public async Task ChecklistReturnsTheModelReplyOrBuiltInStepsWithoutAModel()
        {
            using var model = new FakeOllama("1. Pack the bag.");
            Assert.Equal("1. Pack the bag.", await CreateAgent(model.Address).RunAsync("/checklist plan a trip"));
            Assert.Contains("plan a trip", model.LastRequest.GetProperty("prompt").GetString());

            var agent = CreateAgentWithoutModel();
            // With no model reachable, the agent falls back to five fixed numbered steps, and it
            // also accepts the checklist: form with a colon.
            var steps = (await agent.RunAsync("checklist: plan a trip")).Split(Environment.NewLine);
            Assert.Equal(5, steps.Length);
            Assert.Equal("1. Clarify the desired outcome.", steps[0]);
            Assert.Equal("5. Verify the result and document next actions.", steps[4]);

            Assert.Equal("Describe a task after /checklist.", await agent.RunAsync("/checklist"));
        }

        [Fact]
        public async Task FreePromptCarriesUserNameAndToneFromMemory()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MemoryPath)!);
            // The memory file uses camelCase keys, and lastTasks starts empty so only the name and
            // tone shape the prompt.
            File.WriteAllText(MemoryPath, """{ "userName": "Ada", "preferredTone": "playful", "lastTasks": [] }""");
            using var model = new FakeOllama("Hello Ada!");

            Assert.Equal("Hello Ada!", await CreateAgent(model.Address).RunAsync("Say hello"));
            var prompt = model.LastRequest.GetProperty("prompt").GetString();
            Assert.Contains("User name: Ada.", prompt);
            Assert.Contains("Preferred tone: playful.", prompt);
            Assert.EndsWith("Say hello", prompt);
        }

        [Fact]
        public async Task FreePromptExplainsAMissingModelOrAnEmptyReply()
        {
            Assert.Equal(Unreachable, await CreateAgentWithoutModel().RunAsync("Say hello"));

            using var model = new FakeOllama("   ");
            Assert.Equal("The local model returned an empty response.", await CreateAgent(model.Address).RunAsync("Say hello"));
        }

        [Fact]
        public async Task MemoryKeepsTheNewestFivePromptsWithoutRepeats()
        {
            var agent = Agent.CreateDefault(MemoryPath);
            // Worked trace, newest first: after a, b and c the list is c, b, a. Then /SEARCH A
            // replaces a, ignoring case, and moves to the front, giving /SEARCH A, c, b. Next d
            // and e push it to e, d, /SEARCH A, c, b. Last, f drops the oldest entry, b, which
            // leaves five.
            foreach (var prompt in new[] { "/search a", "/search b", "/search c", "/SEARCH A", "/search d", "/search e", "/search f" })
            {
                await agent.RunAsync(prompt);
            }

            using var memory = JsonDocument.Parse(File.ReadAllText(MemoryPath));
            var tasks = memory.RootElement.GetProperty("lastTasks").Deserialize<string[]>();
            Assert.Equal(new[] { "/search f", "/search e", "/search d", "/SEARCH A", "/search c" }, tasks);
        }
    }
}
