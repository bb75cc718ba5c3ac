/*
 * A sidebar editor that shows a four-line summary of the selected content's settings. Its Change
 * button reopens SelectFilesDialog on those same settings, and after OK it redraws the summary and
 * raises ContentEdited so the host knows the content changed.
 */
using System;
using System.Windows.Forms;
using WindowsLive.Writer.Api;

namespace VisualStudioSolutionUploader
{
    /// <summary>
    /// Sidebar editor: shows the selected content's settings and changes them through
    /// <see cref="SelectFilesDialog"/>.
    /// </summary>
    public class PropertiesPanel : SmartContentEditor
    {
        private Label m_summary = new Label();

        public PropertiesPanel()
        {
            m_summary.SetBounds(4, 4, 192, 100);
            Button change = new Button();
            change.Text = "Change...";
            change.SetBounds(4, 108, 80, 24);
            change.Click += new EventHandler(Change);
            Controls.Add(m_summary);
            Controls.Add(change);
        }

        protected override void OnSelectedContentChanged()
        {
            // The settings are read again from the content's properties on each call, so the
            // summary shows what is stored now.
            PluginSettings settings = new PluginSettings(SelectedContent.Properties);
            m_summary.Text = string.Format("Solution: {0}\nZip file: {1}\nClean: {2}\nBuild: {3}",
                settings.SelectedSolution, settings.SolutionZipFile, settings.Clean, settings.Build);
        }

        private void Change(object sender, EventArgs e)
        {
            using (SelectFilesDialog dialog = new SelectFilesDialog(new PluginSettings(SelectedContent.Properties)))
            {
                // On Cancel the method returns here, so the summary is not redrawn and no edit is
                // reported.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            OnSelectedContentChanged();
            OnContentEdited();
        }
    }
}
