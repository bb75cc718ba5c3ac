// Stand-in for the blog editor that loads the plug-in: one window that does the editor's part
// (load it, insert, options, sidebar, publish) and no more.
using System;
using System.Drawing;
using System.Windows.Forms;
using VisualStudioSolutionUploader;
using WindowsLive.Writer.Api;

namespace WriterHost
{
    /// <summary>
    /// The post's contents on the left, the plug-in's sidebar on the right, the published HTML below.
    /// </summary>
    public class HostWindow : Form
    {
        private SmartContentSource m_plugin = new VisualStudioSolutionPlugin();
        private ListBox m_contents = new ListBox();
        private SmartContentEditor m_editor;
        private TextBox m_html = new TextBox();

        public HostWindow()
        {
            Type type = m_plugin.GetType();
            WriterPluginAttribute plugin = (WriterPluginAttribute)Attribute.GetCustomAttribute(type, typeof(WriterPluginAttribute));
            m_plugin.Initialize(new PropertyStore());
            Text = plugin.Name;
            ClientSize = new Size(640, 420);

            Button insert = AddButton(((InsertableContentSourceAttribute)Attribute.GetCustomAttribute(type, typeof(InsertableContentSourceAttribute))).MenuText, 8, Insert);
            insert.Image = Image.FromStream(type.Assembly.GetManifestResourceStream(type, plugin.ImagePath));
            insert.ImageAlign = ContentAlignment.MiddleLeft;
            AddButton("Options...", 196, delegate { m_plugin.EditOptions(this); }).Enabled = plugin.HasEditableOptions;
            AddButton("Publish", 384, Publish);

            // The editor site here, and the publishing context in Publish, are passed as null,
            // whereas the real editor supplies both objects.
            m_editor = m_plugin.CreateEditor(null);
            m_editor.SetBounds(436, 44, 196, 160);
            m_editor.Visible = false;
            m_editor.ContentEdited += delegate { m_contents.Items[m_contents.SelectedIndex] = m_contents.SelectedItem; };
            m_contents.SetBounds(8, 44, 420, 160);
            m_contents.HorizontalScrollbar = true;
            m_contents.SelectedIndexChanged += delegate
            {
                m_editor.SelectedContent = (ISmartContent)m_contents.SelectedItem;
                m_editor.Visible = true;
            };
            m_html.Multiline = m_html.ReadOnly = true;
            m_html.ScrollBars = ScrollBars.Both;
            m_html.SetBounds(8, 212, 624, 200);
            Controls.AddRange(new Control[] { m_contents, m_editor, m_html });
        }

        private Button AddButton(string text, int x, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 8, 180, 28);
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        private void Insert(object sender, EventArgs e)
        {
            SmartContent content = new SmartContent();
            if (m_plugin.CreateContent(this, content) == DialogResult.OK)
                m_contents.SelectedIndex = m_contents.Items.Add(content);
        }

        private void Publish(object sender, EventArgs e)
        {
            try
            {
                m_html.Text = string.Empty;
                foreach (ISmartContent content in m_contents.Items)
                    m_html.AppendText(m_plugin.GeneratePublishHtml(content, null) + Environment.NewLine);
            }
            catch (Exception error)
            {
                MessageBox.Show(this, error.Message, Text);
            }
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new HostWindow());
        }
    }
}
