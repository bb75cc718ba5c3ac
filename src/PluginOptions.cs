/*
 * A small fixed-size dialog that edits one setting, the clean filter, in a text box filled from
 * the PluginSettings it is given. OK copies the box back into those settings and closes the form,
 * while Cancel or Escape closes it without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualStudioSolutionUploader
{
    /// <summary>
    /// Edits the clean filter: names or endings separated by ';'. OK writes it to the settings.
    /// </summary>
    public class PluginOptions : Form
    {
        private PluginSettings m_settings;
        private TextBox m_cleanFilter = new TextBox();

        public PluginOptions(PluginSettings settings)
        {
            // Ok writes the edited filter back into this settings object, and that write is the
            // form's only result.
            m_settings = settings;
            Text = "Visual Studio Solution Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(400, 90);

            Label label = new Label();
            label.Text = "Clean filter (e.g. bin;obj;.suo;.user):";
            label.SetBounds(8, 8, 384, 20);
            m_cleanFilter.Text = settings.CleanFilter;
            m_cleanFilter.SetBounds(8, 30, 384, 24);
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(236, 60, 76, 24);
            ok.Click += new EventHandler(Ok);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.SetBounds(316, 60, 76, 24);
            // Cancel only closes the form, so any edit in the box is discarded.
            cancel.Click += delegate { Close(); };
            // Enter clicks OK and Escape clicks Cancel, so keyboard use takes the same paths as
            // the buttons.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, m_cleanFilter, ok, cancel });
        }

        /// <summary>
        /// The text is stored exactly as typed, with no trimming and no check of the ';'-separated
        /// parts, so an empty box stores an empty filter.
        /// </summary>
        private void Ok(object sender, EventArgs e)
        {
            m_settings.CleanFilter = m_cleanFilter.Text;
            Close();
        }
    }
}
