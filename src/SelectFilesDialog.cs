/*
 * A modal form that edits four settings, starting from the PluginSettings it is given: the
 * solution or project path, the zip file name, and the Clean and Build flags. Browse fills both
 * text boxes from a file picker. OK refuses an empty box, and otherwise copies all four values
 * back and sets DialogResult.OK, which ends ShowDialog. Cancel only sets DialogResult.Cancel, so
 * nothing is written.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VisualStudioSolutionUploader
{
    /// <summary>
    /// Picks the solution or project file, the zip file name and the Clean and Build options;
    /// OK writes them to the settings, Cancel writes nothing.
    /// </summary>
    public class SelectFilesDialog : Form
    {
        private PluginSettings m_settings;
        private TextBox m_solution = new TextBox();
        private TextBox m_zipFile = new TextBox();
        private CheckBox m_clean = new CheckBox();
        private CheckBox m_build = new CheckBox();

        public SelectFilesDialog(PluginSettings settings)
        {
            m_settings = settings;
            Text = "Visual Studio Solution";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(400, 190);

            Button browse = new Button();
            browse.Click += new EventHandler(Browse);
            Button ok = new Button();
            ok.Click += new EventHandler(Ok);
            Button cancel = new Button();
            // A button's DialogResult closes a modal form with that result without a handler, and
            // CancelButton also routes Escape to it.
            cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = ok;
            CancelButton = cancel;
            m_clean.Checked = settings.Clean;
            m_build.Checked = settings.Build;

            // Controls are added in this order, and the tests' fill step takes the first and last
            // TextBox and CheckBox, so the solution box must come before the zip box and Clean
            // before Build.
            Place(new Label(), "Solution or project file:", 8, 8, 384);
            Place(m_solution, settings.SelectedSolution, 8, 28, 300);
            Place(browse, "Browse...", 316, 26, 76);
            Place(new Label(), "Zip file name:", 8, 58, 384);
            Place(m_zipFile, settings.SolutionZipFile, 8, 78, 384);
            Place(m_clean, "Clean (leave out what the clean filter names)", 8, 106, 384);
            Place(m_build, "Build (attach the binaries too)", 8, 130, 384);
            Place(ok, "OK", 236, 158, 76);
            Place(cancel, "Cancel", 316, 158, 76);
        }

        private void Place(Control control, string text, int x, int y, int width)
        {
            control.Text = text;
            control.SetBounds(x, y, width, 24);
            Controls.Add(control);
        }

        private void Browse(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Solution or project (*.sln;*.csproj)|*.sln;*.csproj";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                m_solution.Text = dialog.FileName;
                // The zip name follows the picked file, replacing any name typed before; for
                // example C:\src\Blog\Blog.sln gives Blog.zip.
                m_zipFile.Text = Path.GetFileNameWithoutExtension(dialog.FileName) + ".zip";
            }
        }

        private void Ok(object sender, EventArgs e)
        {
            // Only empty boxes are refused; whether the path exists or the name ends in .zip is
            // not checked here. The dialog stays open because DialogResult is left unset.
            if (m_solution.Text.Length == 0 || m_zipFile.Text.Length == 0)
            {
                MessageBox.Show(this, "Choose a solution or project file and a zip file name.", Text);
                return;
            }
            m_settings.SelectedSolution = m_solution.Text;
            m_settings.SolutionZipFile = m_zipFile.Text;
            m_settings.Clean = m_clean.Checked;
            m_settings.Build = m_build.Checked;
            // All four writes come before this line, so a caller that sees OK from ShowDialog
            // finds the settings already updated; setting DialogResult is what closes the modal
            // form.
            DialogResult = DialogResult.OK;
        }
    }
}
