/*
 * Code-behind for the main window. It builds one Agent at construction and runs the prompt box
 * text through it when Run is clicked, then shows the reply or an error.
 */
using System;
using System.IO;
using System.Windows;
using PerkForgeAssistantLite.Core;

namespace PerkForgeAssistantLite.UI
{
    public partial class MainWindow
    {
        private readonly Agent _agent;

        public MainWindow()
        {
            InitializeComponent();
            // The memory file is resolved relative to the executable's folder, not the working
            // directory.
            var memoryPath = Path.Combine(AppContext.BaseDirectory, "src", "memory", "memory.json");
            _agent = Agent.CreateDefault(memoryPath);
        }

        private async void RunButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling Run prevents overlapping runs, which would both read and rewrite the same
            // memory file. The finally block turns it back on even after an error.
            RunButton.IsEnabled = false;
            StatusText.Text = "Running locally...";

            try
            {
                OutputBox.Text = await _agent.RunAsync(PromptBox.Text);
                StatusText.Text = "Complete";
            }
            catch (Exception exception)
            {
                OutputBox.Text = $"Error: {exception.Message}";
                StatusText.Text = "Error";
            }
            finally
            {
                RunButton.IsEnabled = true;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            PromptBox.Clear();
            OutputBox.Clear();
            StatusText.Text = "Ready";
        }
    }
}
