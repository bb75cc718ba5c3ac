// Stand-in for the blog editor's plug-in API, written from the plug-in's calls alone, with the
// editor's own side of it: a properties store, a content and its attached files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WindowsLive.Writer.Api
{
    public class WriterPluginAttribute : Attribute
    {
        /// <summary>
        /// The id argument is dropped and no Id is kept in this stub, unlike the editor's own
        /// attribute, which keeps the id it is given.
        /// </summary>
        public WriterPluginAttribute(string id, string name) { Name = name; }

        public string Name, ImagePath, PublisherUrl, Description;
        public bool HasEditableOptions;
    }

    public class InsertableContentSourceAttribute : Attribute
    {
        public InsertableContentSourceAttribute(string menuText) { MenuText = menuText; }

        public string MenuText;
    }

    public interface IProperties
    {
        string GetString(string name, string defaultValue);
        void SetString(string name, string value);
        bool GetBoolean(string name, bool defaultValue);
        void SetBoolean(string name, bool value);
    }

    public interface ISmartContent
    {
        IProperties Properties { get; }
        SupportingFiles Files { get; }
    }

    public interface IPublishingContext { }

    public interface ISmartContentEditorSite { }

    public class SmartContentEditor : UserControl
    {
        private ISmartContent m_selectedContent;

        public event EventHandler ContentEdited;

        public ISmartContent SelectedContent
        {
            get { return m_selectedContent; }
            set { m_selectedContent = value; OnSelectedContentChanged(); }
        }

        protected virtual void OnSelectedContentChanged() { }

        protected void OnContentEdited() { ContentEdited?.Invoke(this, EventArgs.Empty); }
    }

    public abstract class SmartContentSource
    {
        public IProperties Options { get; private set; }

        public virtual void Initialize(IProperties pluginOptions) { Options = pluginOptions; }

        public abstract DialogResult CreateContent(IWin32Window dialogOwner, ISmartContent newContent);

        public virtual void EditOptions(IWin32Window dialogOwner) { }

        public abstract string GeneratePublishHtml(ISmartContent content, IPublishingContext publishingContext);

        public abstract SmartContentEditor CreateEditor(ISmartContentEditorSite editorSite);
    }

    public class PropertyStore : IProperties
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public string GetString(string name, string defaultValue) { return (string)Get(name, defaultValue); }
        public void SetString(string name, string value) { m_values[name] = value; }
        public bool GetBoolean(string name, bool defaultValue) { return (bool)Get(name, defaultValue); }
        public void SetBoolean(string name, bool value) { m_values[name] = value; }

        private object Get(string name, object defaultValue)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public override string ToString() { return string.Join("; ", m_values.Select(pair => pair.Key + "=" + pair.Value)); }
    }

    /// <summary>
    /// A content's attached files, copied into a folder of the post's own under the temp folder;
    /// a file's URI is that copy's.
    /// </summary>
    public class SupportingFiles
    {
        private string m_folder = Path.Combine(Path.GetTempPath(), "post-" + Guid.NewGuid().ToString("N"));
        private List<string> m_names = new List<string>();

        public string[] Filenames { get { return m_names.ToArray(); } }

        public void RemoveAll() { m_names.Clear(); }

        public void Add(string fileName, string sourcePath)
        {
            Directory.CreateDirectory(m_folder);
            File.Copy(sourcePath, Path.Combine(m_folder, fileName), true);
            m_names.Add(fileName);
        }

        public Uri GetUri(string fileName) { return new Uri(Path.Combine(m_folder, fileName)); }
    }

    public class SmartContent : ISmartContent
    {
        private PropertyStore m_properties = new PropertyStore();
        private SupportingFiles m_files = new SupportingFiles();

        public IProperties Properties { get { return m_properties; } }
        public SupportingFiles Files { get { return m_files; } }

        public override string ToString() { return m_properties.ToString(); }
    }
}
