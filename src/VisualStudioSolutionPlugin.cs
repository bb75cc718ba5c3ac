/*
 * Lets a Windows Live Writer post carry a zipped Visual Studio solution and, optionally, a zip of
 * its build output. PluginSettings gives typed access to a property bag. The plugin wraps its
 * plugin-wide options in one instance and each content item's properties in others. CreateContent
 * seeds the new item from the plugin-wide defaults and opens the file-selection dialog.
 * GeneratePublishHtml later reads the item's settings, attaches the archives and returns download
 * links. Initialize must run first because CreateContent reads the defaults it sets up.
 */
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Resources;
using WindowsLive.Writer.Api;
using ICSharpCode.SharpZipLib.Zip;

namespace VisualStudioSolutionUploader
{
    /// <summary>
    /// Keeps no state of its own: every property reads or writes one key in the wrapped bag, so
    /// instances over the same bag see the same values. Unset strings read as empty and unset flags
    /// as false.
    /// </summary>
    public class PluginSettings
    {
        IProperties pluginOptions;
        public PluginSettings(IProperties options) { pluginOptions = options; }

        public string SelectedSolution
        {
            get { return pluginOptions.GetString("selectedPath", string.Empty); }
            set { pluginOptions.SetString("selectedPath", value); }
        }

        public string SolutionZipFile
        {
            get { return pluginOptions.GetString("fileName", string.Empty); }
            set { pluginOptions.SetString("fileName", value); }
        }

        public bool Clean
        {
            get { return pluginOptions.GetBoolean("clean", false); }
            set { pluginOptions.SetBoolean("clean", value); }
        }

        public bool Build
        {
            get { return pluginOptions.GetBoolean("build", false); }
            set { pluginOptions.SetBoolean("build", value); }
        }

        public string BuildPath
        {
            get { return pluginOptions.GetString("buildPath", string.Empty); }
            set { pluginOptions.SetString("buildPath", value); }
        }

        public string BuildZipFile
        {
            get { return pluginOptions.GetString("buildFileName", string.Empty); }
            set { pluginOptions.SetString("buildFileName", value); }
        }

        public string CleanFilter
        {
            get { return pluginOptions.GetString("cleanFilter", string.Empty); }
            set { pluginOptions.SetString("cleanFilter", value); }
        }

    }

    [WriterPlugin("18d43e01-4549-4fde-8ca6-c7b4b7385fac"
        ,"VisualStudioProjectUploader"
        ,ImagePath="VSIcon.png"
        ,PublisherUrl="http://publisher.example"
        ,Description = "Upload a Visual Studio Solution onto your blog post"
        ,HasEditableOptions = true)]
    [InsertableContentSource("Visual Studio Solution")]
    public class VisualStudioSolutionPlugin : SmartContentSource
    {
        /// <summary>
        /// Stays null until Initialize runs, and CreateContent dereferences it.
        /// </summary>
        private PluginSettings m_defaultsettings = null;

        public override void Initialize(IProperties pluginOptions)
        {
            base.Initialize(pluginOptions);
            m_defaultsettings = new PluginSettings(pluginOptions);
        }

        public override DialogResult CreateContent(IWin32Window dialogOwner, ISmartContent newContent)
        {
            // Add new content to the argument ISmartContent
            PluginSettings settings = new PluginSettings(newContent.Properties);
            // Only the clean filter is copied from the plugin-wide defaults, so the other settings
            // start at their empty or false defaults until the dialog sets them.
            settings.CleanFilter = m_defaultsettings.CleanFilter;

            SelectFilesDialog dlg = new SelectFilesDialog(settings);
            // The dialog's result is passed back to Writer unchanged.
            DialogResult result = dlg.ShowDialog();
            return result;
        }

        public override void EditOptions(IWin32Window dialogOwner)
        {
            // Wraps the plugin-wide option bag rather than any content item, so edits made here
            // are not tied to one post.
            PluginSettings settings = new PluginSettings(Options);
            PluginOptions dialog = new PluginOptions(settings);
            dialog.Show();
        }

        public override string GeneratePublishHtml(ISmartContent content, IPublishingContext publishingContext)
        {
            // Publish content as HTML
            content.Files.RemoveAll();
            string buildZipFile = string.Empty;
            string content_html = string.Empty;

            PluginSettings settings = new PluginSettings(content.Properties);

            SolutionManager manager = new SolutionManager();

            string zipFile = manager.ZipSolution(settings);
            // An empty path means nothing is attached, and the method then returns just "</p>".
            if (!string.IsNullOrEmpty(zipFile))
            {
                //Copy Source to  IContent

                content.Files.Add(settings.SolutionZipFile, zipFile);

                // This index is valid only because the list was cleared before the solution
                // archive was added.
                string uri = content.Files.GetUri(content.Files.Filenames[0]).ToString();

                content_html = string.Format("<p>Download Solution - <a href=\"{0}\">{1}</a>", uri, settings.SolutionZipFile);

                if (settings.Build)
                {
                    string path = manager.BuildSolution(settings);

                    // The build archive goes in the temp directory under the configured name. For
                    // example, "bin.zip" becomes the temp path joined with "bin.zip".
                    buildZipFile = Path.Combine(Path.GetTempPath(), settings.BuildZipFile);
                    manager.Zip(buildZipFile, path);

                    content.Files.Add(settings.BuildZipFile, buildZipFile);

                    string contentUri = content.Files.GetUri(content.Files.Filenames[1]).ToString();
                    content_html += string.Format("\t|\tDownload Binaries - <a href=\"{0}\">{1}</a>", contentUri, settings.BuildZipFile);
                }

            }

            // The closing tag is always appended, even when no links were written.
            return content_html + "</p>";
        }

        public override SmartContentEditor CreateEditor(ISmartContentEditorSite editorSite)
        {
            // Each call returns a new panel.
            return new PropertiesPanel();
        }
    }
}
