/*
 * Drives the plug-in through the calls the host makes (Initialize, CreateContent, EditOptions,
 * CreateEditor and GeneratePublishHtml) and checks the resulting settings, sidebar text, attached
 * zip files and published HTML. Modal dialogs are worked by Drive, which posts one scripted step
 * per timer tick to the topmost open form while the blocking call runs. xUnit builds a new
 * instance for each test, so each test gets its own options store, plug-in and temp folder.
 * Parallel runs are turned off for the assembly because steps find their form through the
 * process-wide Application.OpenForms.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using WindowsLive.Writer.Api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisualStudioSolutionUploader.Tests
{
    /// <summary>
    /// Each job through the plug-in's entry points, as the host calls them.
    /// </summary>
    public class PluginTests
    {
        private PropertyStore m_options = new PropertyStore();
        private VisualStudioSolutionPlugin m_plugin = new VisualStudioSolutionPlugin();
        /// <summary>
        /// A new folder name for each instance keeps the trees written by WriteFiles apart between
        /// tests.
        /// </summary>
        private string m_root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The plug-in is tied to m_options here, so a test can seed a setting in that store before
        /// inserting, as the clean test does.
        /// </summary>
        public PluginTests() { m_plugin.Initialize(m_options); }

        /// <summary>
        /// Runs code that shows a modal form, posting one step a tick to the form on top.
        /// </summary>
        private static void Drive(Action code, params Action<Form>[] steps)
        {
            // The index of the next step only moves forward, so each step runs once and ticks
            // after the last step do nothing.
            int next = 0;
            // This is a WinForms timer, so it ticks on this thread's message loop, which a modal
            // dialog inside code keeps pumping; that is how steps run while code is blocked.
            using (Timer timer = new Timer())
            {
                timer.Tick += delegate
                {
                    // Application.OpenForms lists forms in the order they opened, so the last one
                    // is taken as the form a step should act on.
                    Form top = Application.OpenForms.Cast<Form>().Last();
                    if (next < steps.Length)
                        top.BeginInvoke(steps[next++], top);
                };
                timer.Start();
                // This blocks until the dialog opened by code closes; if the steps run out while a
                // dialog is still open, the call does not return.
                code();
            }
        }

        /// <summary>
        /// A step that fills the insert dialog and clicks OK.
        /// </summary>
        private static Action<Form> Fill(string solution, bool clean, bool build)
        {
            // The step finds controls only by type and position, and it derives the zip name as
            // Browse does, so /src/Blog/Blog.sln gives Blog.zip.
            return delegate(Form dialog)
            {
                dialog.Controls.OfType<TextBox>().First().Text = solution;
                dialog.Controls.OfType<TextBox>().Last().Text = Path.GetFileNameWithoutExtension(solution) + ".zip";
                dialog.Controls.OfType<CheckBox>().First().Checked = clean;
                dialog.Controls.OfType<CheckBox>().Last().Checked = build;
                ((Button)dialog.AcceptButton).PerformClick();
            };
        }

        private SmartContent Insert(params Action<Form>[] steps)
        {
            SmartContent content = new SmartContent();
            // The result stays None unless CreateContent returns OK or another value, and anything
            // but OK gives null, which is how a cancelled insert is detected.
            DialogResult result = DialogResult.None;
            Drive(delegate { result = m_plugin.CreateContent(null, content); }, steps);
            return result == DialogResult.OK ? content : null;
        }

        private string WriteFiles(params string[] names)
        {
            foreach (string name in names)
            {
                // Parent folders are created for each file, so names can be nested paths such as
                // Blog/Blog/Program.cs; every file gets the same one-line C# text.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_root, name)));
                File.WriteAllText(Path.Combine(m_root, name), "class A { }");
            }
            // The first name's full path is returned, so callers list the solution or project file
            // first.
            return Path.Combine(m_root, names[0]);
        }

        private static string[] Entries(SmartContent content, int index)
        {
            // Opens the attachment at that index in Filenames through its URI's local path, and
            // returns the entry names sorted, so assertions do not depend on the order in which
            // the zip was written.
            using (ZipFile zip = new ZipFile(content.Files.GetUri(content.Files.Filenames[index]).LocalPath))
                return zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void Load_ReadsAttributesIconAndOptions()
        {
            Type type = typeof(VisualStudioSolutionPlugin);
            WriterPluginAttribute plugin = (WriterPluginAttribute)Attribute.GetCustomAttribute(type, typeof(WriterPluginAttribute));
            Assert.True(plugin.HasEditableOptions);
            Assert.Equal("Visual Studio Solution", ((InsertableContentSourceAttribute)Attribute.GetCustomAttribute(type, typeof(InsertableContentSourceAttribute))).MenuText);
            // The icon is loaded as an embedded resource named by ImagePath within the plug-in
            // type's namespace, and it must be 16 pixels wide.
            Assert.Equal(16, new Bitmap(type.Assembly.GetManifestResourceStream(type, plugin.ImagePath)).Width);
            // Assert.Same requires the very store passed to Initialize, since tests write to
            // m_options and expect the plug-in to see those writes.
            Assert.Same(m_options, m_plugin.Options);
        }

        [Fact]
        public void Insert_CancelStoresNothingAndEmptySolutionKeepsTheDialogOpen()
        {
            Assert.Null(Insert(dialog => dialog.CancelButton.PerformClick()));
            // The steps run in order: OK with an empty solution is refused and something other
            // than the dialog comes on top, that form is closed, and then the dialog is filled
            // properly and accepted.
            PluginSettings settings = new PluginSettings(Insert(Fill("", true, true),
                message => { Assert.IsNotType<SelectFilesDialog>(message); message.Close(); },
                Fill("/src/Blog/Blog.sln", true, true)).Properties);
            // Joining the values checks all four at once; the two flags print as True and False.
            Assert.Equal("/src/Blog/Blog.sln|Blog.zip|True|True", string.Join("|", settings.SelectedSolution, settings.SolutionZipFile, settings.Clean, settings.Build));
        }

        [Fact]
        public void Options_CleanFilterIsCarriedByLaterInserts()
        {
            // Unlike CreateContent, this call is not run under Drive, so EditOptions must return
            // while its form stays open for the next line to find.
            m_plugin.EditOptions(null);
            PluginOptions options = Application.OpenForms.OfType<PluginOptions>().Single();
            options.Controls.OfType<TextBox>().Single().Text = "bin;obj";
            options.AcceptButton.PerformClick();
            Assert.Empty(Application.OpenForms.OfType<PluginOptions>());
            // The filter typed in the options form is read back through a later insert's own
            // settings.
            Assert.Equal("bin;obj", new PluginSettings(Insert(Fill("/src/Blog/Blog.sln", true, false)).Properties).CleanFilter);
        }

        [Fact]
        public void Sidebar_ShowsSelectedContentAndReportsEdits()
        {
            SmartContentEditor editor = m_plugin.CreateEditor(null);
            bool edited = false;
            editor.ContentEdited += delegate { edited = true; };
            // Setting SelectedContent refreshes the summary through the editor's setter.
            editor.SelectedContent = Insert(Fill("/src/Blog/Blog.sln", false, false));
            Label summary = editor.Controls.OfType<Label>().Single();
            Assert.Contains("/src/Blog/Blog.sln", summary.Text);
            // Change opens SelectFilesDialog modally, so the click runs under Drive with a fill
            // step; after OK the panel redraws and raises ContentEdited.
            Drive(editor.Controls.OfType<Button>().Single().PerformClick, Fill("/src/Shop/Shop.sln", false, true));
            Assert.True(edited);
            Assert.Contains("Shop.zip", summary.Text);
            Assert.Contains("Build: True", summary.Text);
        }

        [Fact]
        public void Publish_AttachesTheWholeSolutionTreeAndLinksItButNothingWithNoSolution()
        {
            SmartContent content = Insert(Fill(WriteFiles("Blog/Blog.sln", "Blog/Blog/Program.cs", "Blog/Blog/Properties/AssemblyInfo.cs"), false, false));
            string html = m_plugin.GeneratePublishHtml(content, null);
            // Entry names are relative to the solution's folder, so Blog/Blog.sln is stored as
            // Blog.sln and its project folder as Blog/.
            Assert.Equal(new[] { "Blog.sln", "Blog/Program.cs", "Blog/Properties/AssemblyInfo.cs" }, Entries(content, 0));
            Assert.Equal(string.Format("<p>Download Solution - <a href=\"{0}\">Blog.zip</a></p>", content.Files.GetUri("Blog.zip")), html);
            // A content with no settings publishes just </p> and attaches no file.
            content = new SmartContent();
            Assert.Equal("</p>", m_plugin.GeneratePublishHtml(content, null));
            Assert.Empty(content.Files.Filenames);
        }

        [Theory]
        [InlineData("Blog")]
        [InlineData("Robin")]
        public void Publish_CleanLeavesOutFilteredNamesAtEveryDepth(string folder)
        {
            // The filter names folders (bin, obj) and a file ending (.suo). In the Robin case the
            // solution's own folder ends in bin, and its files must still be kept.
            m_options.SetString("cleanFilter", "bin;obj;.suo");
            SmartContent content = Insert(Fill(WriteFiles(folder + "/A.sln", folder + "/A.suo", folder + "/bin/x.dll",
                folder + "/A/A.cs", folder + "/A/obj/x.cs", folder + "/A/Sub/Deep/B.cs", folder + "/A/Sub/Deep/B.suo"), true, false));
            m_plugin.GeneratePublishHtml(content, null);
            // A.suo, bin/x.dll, A/obj/x.cs and A/Sub/Deep/B.suo are left out at each depth.
            Assert.Equal(new[] { "A.sln", "A/A.cs", "A/Sub/", "A/Sub/Deep/B.cs" }, Entries(content, 0));
        }

        [Theory]
        [InlineData("Tiny/Tiny.csproj")]
        [InlineData("Tiny.sln")]
        public void PublishWithBuild_AttachesReleaseAndDebugBinariesSecond(string solution)
        {
            // The project path comes first, so it is returned; its placeholder text is overwritten
            // with project XML below.
            string project = WriteFiles("Tiny/Tiny/Tiny.csproj", "Tiny/Tiny/A.cs");
            // A minimal solution that lists the one project under a GUID, with both Debug and
            // Release set to build.
            File.WriteAllText(Path.Combine(m_root, "Tiny/Tiny.sln"), string.Format("Microsoft Visual Studio Solution File, Format Version 12.00\nProject(\"{{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}}\") = \"Tiny\", \"Tiny\\Tiny.csproj\", \"{0}\"\nEndProject\nGlobal\n"
                + "GlobalSection(SolutionConfigurationPlatforms) = preSolution\nDebug|Any CPU = Debug|Any CPU\nRelease|Any CPU = Release|Any CPU\nEndGlobalSection\n"
                + "GlobalSection(ProjectConfigurationPlatforms) = postSolution\n{0}.Debug|Any CPU.Build.0 = Debug|Any CPU\n{0}.Release|Any CPU.Build.0 = Release|Any CPU\nEndGlobalSection\nEndGlobal", Guid.Empty.ToString("B")));
            // A library whose output goes to bin\Debug\ or bin\Release\, so building both
            // configurations gives a Tiny.dll in each.
            File.WriteAllText(project, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>"
                + "<OutputType>Library</OutputType><OutputPath>bin\\$(Configuration)\\</OutputPath></PropertyGroup><ItemGroup>"
                + "<Compile Include=\"A.cs\" /></ItemGroup><Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" /></Project>");
            // Either case names a file called Tiny, so the source zip is Tiny.zip:
            // Tiny/Tiny/Tiny.csproj in one case and Tiny/Tiny.sln in the other.
            SmartContent content = Insert(Fill(Path.Combine(m_root, "Tiny", solution), false, true));
            string html = m_plugin.GeneratePublishHtml(content, null);
            // The source zip is attached first and the binaries zip second, which is why Entries
            // reads index 1 below.
            Assert.Equal(new[] { "Tiny.zip", "Tiny_binaries.zip" }, content.Files.Filenames);
            Assert.Equal(new[] { "Debug/Tiny.dll", "Release/Tiny.dll" }, Entries(content, 1));
            // The binaries link ends the published HTML.
            Assert.EndsWith(string.Format("Download Binaries - <a href=\"{0}\">Tiny_binaries.zip</a></p>", content.Files.GetUri("Tiny_binaries.zip")), html);
        }
    }
}
