using System.Reflection;
using Microsoft.Web.WebView2.WinForms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Field_Time.Tests
{
    /// <summary>
    /// Points the application data folder at a temporary one for the whole run and gives each
    /// test a fresh trial and no saved data. Also drives forms the way a user would.
    /// </summary>
    internal static class TestApp
    {
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "FieldTimeTests-" + Guid.NewGuid().ToString("N"));

        static TestApp()
        {
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("APPDATA", AppData);
        }

        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FieldTime");

        public static string TrialFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FieldTimeTrial.txt");

        public static void Reset()
        {
            Assert.StartsWith(AppData, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
            File.Delete(TrialFile);
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
        }

        public static T Get<T>(object owner, string fieldName)
        {
            return (T)owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static T OpenForm<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        public static void ClickMenu(Form form, string name)
        {
            form.MainMenuStrip.Items[name].PerformClick();
        }

        public static void ClickButton(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        /// <summary>
        /// A click on a grid cell, as the grid raises it for a mouse click.
        /// </summary>
        public static void ClickCell(DataGridView grid, int row, string column)
        {
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns[column].Index, row) });
        }

        /// <summary>
        /// Types text into a cell and leaves it; false when validation kept the edit from being
        /// committed.
        /// </summary>
        public static bool EditCell(DataGridView grid, int row, string column, string text)
        {
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            bool committed = grid.EndEdit();
            if (!committed)
                grid.CancelEdit();
            return committed;
        }

        /// <summary>
        /// Adds a row as the grid's blank last row does, through the list it is bound to, and
        /// returns its index. Mono's grid can't take a new row from code while that row shows.
        /// </summary>
        public static int AddRow(DataGridView grid)
        {
            grid.AllowUserToAddRows = false;
            ((System.ComponentModel.IBindingList)grid.DataSource).AddNew();
            grid.AllowUserToAddRows = true;
            return grid.Rows.Count - 2;
        }

        /// <summary>
        /// A square field whose south-west corner is at the given point, its boundary set the way
        /// the map sets it.
        /// </summary>
        public static Field Square(string name, double lat = 41, double lng = -93, double size = 0.004)
        {
            var field = new Field { Name = name };
            Assert.True(field.SetFieldBoundary(SquarePoints(lat, lng, size)));
            return field;
        }

        public static List<List<double>> SquarePoints(double lat = 41, double lng = -93, double size = 0.004)
        {
            return new List<List<double>>
            {
                new List<double> { lat, lng }, new List<double> { lat, lng + size },
                new List<double> { lat + size, lng + size }, new List<double> { lat + size, lng }
            };
        }

        public static string SquareJson(double lat = 41, double lng = -93, double size = 0.004)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(SquarePoints(lat, lng, size));
        }

        /// <summary>
        /// Speaks for the map page: types the message into the stand-in's box and presses Enter.
        /// </summary>
        public static void SendFromPage(WebView2 webView, string json)
        {
            TextBox box = webView.Controls.OfType<TextBox>().Single();
            box.Text = json;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        /// <summary>
        /// The messages posted to the page so far, as the stand-in lists them.
        /// </summary>
        public static List<string> Posted(WebView2 webView)
        {
            return webView.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToList();
        }
    }

    /// <summary>
    /// Answers every modal window (message boxes, dialogs) that opens while it lives, in turn with
    /// the given answers (the last one repeats), and keeps the windows' captions.
    /// </summary>
    internal sealed class ModalAnswers : IDisposable
    {
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 };
        private readonly Queue<DialogResult> answers;
        private DialogResult lastAnswer;
        private readonly Action<Form> beforeAnswer;

        public List<string> Captions { get; } = new List<string>();

        public ModalAnswers(params DialogResult[] answers) : this(null, answers) { }

        public ModalAnswers(Action<Form> beforeAnswer, params DialogResult[] answers)
        {
            this.answers = new Queue<DialogResult>(answers);
            this.beforeAnswer = beforeAnswer;
            lastAnswer = answers.Length > 0 ? answers[0] : DialogResult.OK;
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                if (answers.Count > 0)
                    lastAnswer = answers.Dequeue();
                Captions.Add(form.Text);
                beforeAnswer?.Invoke(form);
                if (form.Visible)
                    form.DialogResult = lastAnswer;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
