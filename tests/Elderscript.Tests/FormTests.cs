/*
 * Drives the Elderscript form through reflection. Start writes or deletes Loader.swf beside the
 * assembly before it builds and shows the form. Get reads the form's private control fields by
 * name, and Click raises a control's click handling directly. Open answers the modal file dialog
 * from a timer, because pressing the button blocks until that dialog closes. Dispose closes the
 * form and removes the loader file after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ElderscriptTests
{
    /// <summary>
    /// Each test builds the real form and presses its controls. They share the exe's folder,
    /// where Loader.swf is put or removed, so they stay in one class and run one at a time.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Start and Dispose put Loader.swf here, and the form reports this same path in
        /// holdSWFLoc.
        /// </summary>
        static readonly string exeFolder = Path.GetDirectoryName(typeof(Elderscript.Elderscript).Assembly.Location);
        static readonly string loaderPath = Path.Combine(exeFolder, "Loader.swf");
        Elderscript.Elderscript form;

        void Start(bool withLoader)
        {
            // An empty file is enough, since the tests look only at names and visibility.
            // File.Delete does nothing when the file is already absent.
            if (withLoader)
                File.WriteAllText(loaderPath, "");
            else
                File.Delete(loaderPath);
            // The file has to be in place or gone before the form is built, so the form finds it,
            // or not, as it starts.
            form = new Elderscript.Elderscript();
            form.Show();
        }

        public void Dispose()
        {
            // form is still null if Start threw before creating it.
            form?.Dispose();
            File.Delete(loaderPath);
        }

        T Get<T>(string name) where T : Control
        {
            // A wrong name makes GetField return null, so the call throws NullReferenceException.
            return (T)typeof(Elderscript.Elderscript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        void Click(string name)
        {
            // OnClick is protected, so it is called through reflection. Unlike PerformClick, this
            // works on any control and fires even when the control is hidden or disabled.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Get<Control>(name), new object[] { EventArgs.Empty });
        }

        /// <summary>Shows in the movie area the file name of the movie that FP holds, or "".</summary>
        string Shown => Get<Control>("FP").Text;

        /// <summary>
        /// Clicks Open SWF File and answers its dialog: types path and presses Open, or presses
        /// Cancel when path is null.
        /// </summary>
        void Open(string path)
        {
            // The click opens the dialog modally and blocks, so this timer's Tick, pumped by the
            // dialog's loop, is what fills the dialog in.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // Any open form other than the main one is taken as the dialog. Until it appears,
                // each tick returns and waits another 200 ms.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (dialog == null)
                    return;
                // The timer stops before anything is pressed, so the handler can't run again on
                // the closing dialog.
                timer.Stop();
                var controls = All(dialog).ToList();
                if (path != null)
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                controls.OfType<Button>().First(b => b.Text.Contains(path != null ? "Open" : "Cancel")).PerformClick();
            };
            // The timer is started before the click because the click does not return until the
            // dialog has closed.
            timer.Start();
            Click("OpenFileB");
            timer.Dispose();
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            // Walks the control tree depth first, each parent before its children, so nested boxes
            // and buttons are found.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void StartWithoutLoaderShowsThePanel()
        {
            Start(false);
            Assert.True(Get<Panel>("pnlLoad").Visible);
            Assert.Equal("Elderscript: SWF Loader", Get<Label>("lblTitle").Text);
            Assert.False(Get<Control>("FP").Visible);
        }

        [Fact]
        public void StartWithLoaderPlaysItAndReloadReloadsIt()
        {
            Start(true);
            Assert.Equal("Loader.swf", Shown);
            Assert.True(Get<Control>("FP").Visible);
            Assert.False(Get<Panel>("pnlLoad").Visible);

            Click("reloadSWF");
            Assert.Equal("Loader.swf", Shown);
        }

        [Fact]
        public void OpenShowsTheChosenFileAndCancelKeepsIt()
        {
            string movie = Path.Combine(Path.GetTempPath(), "movie.swf");
            File.WriteAllText(movie, "");
            Start(false);

            Open(movie);
            Assert.Equal(movie, form.holdSWFLoc);
            Assert.Equal("movie.swf", Shown);
            Assert.True(Get<Control>("FP").Visible);
            Assert.False(Get<Panel>("pnlLoad").Visible);

            Open(null);
            Assert.Equal(movie, form.holdSWFLoc);
            Assert.Equal("movie.swf", Shown);
        }

        [Fact]
        public void CloseBlanksAndHidesAndReloadBringsItBack()
        {
            Start(true);
            Click("closeSWFile");
            Assert.Equal("", Shown);
            Assert.False(Get<Control>("FP").Visible);
            // Closing blanks and hides the movie but keeps the path, which is what lets the reload
            // below bring it back.
            Assert.Equal(loaderPath, form.holdSWFLoc);

            Click("reloadSWF");
            Assert.Equal("Loader.swf", Shown);
            Assert.True(Get<Control>("FP").Visible);
        }

        [Fact]
        public void ShowButtonTogglesThePanelOverAMovie()
        {
            Start(true);
            // btnShow is a Button, so PerformClick is enough. A second press hides the panel
            // again.
            Get<Button>("btnShow").PerformClick();
            Assert.True(Get<Panel>("pnlLoad").Visible);
            Get<Button>("btnShow").PerformClick();
            Assert.False(Get<Panel>("pnlLoad").Visible);
        }
    }
}
