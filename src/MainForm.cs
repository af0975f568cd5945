/*
 * Runs the main window. After the trial check on Load, it binds the data manager's operators,
 * implements and fields and the time manager's selected fields to the side panel, then loads
 * map.html from the program folder into the web view. The form and the map page exchange JSON
 * strings: the form sends addField and editHeadlands messages, and drawn polygons, field clicks,
 * row-angle lines and headland clicks come back to WebView_WebMessageReceived, which updates Field
 * objects and reposts them. The pairs list box mirrors timeManager.OperatorImplementPairs by
 * index, and Estimate rebuilds those pairs before asking TimeManager for its report.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Field_Time
{
    /// <summary>
    /// Main window: the map fills most of it, and the side panel holds the operator-implement
    /// pairs, the fields selected for the estimate, the map tools for one field and the estimate.
    /// The data and the estimate are created once the trial check has passed.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Null until Load passes the trial check; when the trial has expired, the form closes
        /// while this is still null.
        /// </summary>
        private DataManager dataManager;
        private TimeManager timeManager;

        // Components that are part of the form
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fieldsMenuItem;
        private ToolStripMenuItem operatorsMenuItem;
        private ToolStripMenuItem implementsMenuItem;
        private ToolStripMenuItem implementPreferencesMenuItem;
        private ToolStripMenuItem importShapefilesMenuItem;
        private WebView2 webView;
        private Panel sidePanel;
        private Label pairsLabel;
        private ComboBox operatorComboBox;
        private ComboBox implementComboBox;
        private Button addPairButton;
        private Button removePairButton;
        /// <summary>
        /// Holds display strings, not pair objects: item i stands for
        /// timeManager.OperatorImplementPairs[i], and SelectedPair and removePairButton_Click rely
        /// on that.
        /// </summary>
        private ListBox pairsListBox;
        private Label selectedFieldsLabel;
        private ListBox selectedFieldsListBox;
        private Label fieldLabel;
        private ComboBox fieldComboBox;
        private Button rowAngleButton;
        private Button headlandsButton;
        private Button clearHeadlandsButton;
        private Label startLabel;
        private DateTimePicker startDateTimePicker;
        private Label workDayHoursLabel;
        private NumericUpDown workDayHoursNumericUpDown;
        private Button estimateButton;
        private TextBox estimateTextBox;

        public MainForm()
        {
            InitializeComponent();
            // The comments' example start: 7:00 AM with 10-hour work days.
            startDateTimePicker.Value = DateTime.Today.AddHours(7);
            Load += MainForm_Load;
            FormClosing += MainForm_FormClosing;
        }

        /// <summary>
        /// An expired trial is told to the user and the window closes before anything is loaded.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            LicenseManager.InitializeLicense();
            if (LicenseManager.IsLicenseExpired())
            {
                MessageBox.Show("The trial period has expired.", "Trial Expired", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            Text = $"FieldTime - {LicenseManager.GetDaysLeftInTrial()} days left in trial";

            dataManager = new DataManager();
            timeManager = new TimeManager();
            // The combo boxes show each item's Name, which InitializeComponent sets through
            // DisplayMember.
            operatorComboBox.DataSource = dataManager.Operators;
            implementComboBox.DataSource = dataManager.Implements;
            fieldComboBox.DataSource = dataManager.Fields;
            selectedFieldsListBox.DataSource = timeManager.Fields;

            // Both handlers are attached before Navigate so that neither the first
            // NavigationCompleted nor an early message is missed.
            webView.NavigationCompleted += WebView_NavigationCompleted;
            webView.WebMessageReceived += WebView_WebMessageReceived;
            // CoreWebView2 is null until this await completes, so it must finish before Navigate
            // or any PostWebMessageAsString.
            await webView.EnsureCoreWebView2Async();
            // Turns the absolute path of map.html beside the executable into a file URI;
            // AbsoluteUri escapes spaces and other characters in the path.
            webView.CoreWebView2.Navigate(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map.html")).AbsoluteUri);
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Runs after each navigation, so a loaded or reloaded page is sent every field the
            // data manager holds.
            foreach (Field field in dataManager.Fields)
            {
                PostField(field);
            }
        }

        /// <summary>
        /// Handles what the map page sends: a drawn polygon, a click on a field, a drawn row-angle
        /// line and a click on a boundary segment while headlands are edited.
        /// </summary>
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            JObject message = JObject.Parse(e.TryGetWebMessageAsString());
            // Looked up for every message before the switch; polygonDrawn ignores it, and the
            // other cases do nothing when no field has the id.
            Field field = dataManager.GetFieldByName((string)message["id"]);
            switch ((string)message["eventType"])
            {
                case "polygonDrawn":
                    AddDrawnField(message["coordinates"].ToObject<List<List<double>>>());
                    break;
                // A click toggles the field in timeManager.Fields, the list shown as the selected
                // fields in work order.
                case "polygonClicked":
                    if (field != null)
                        timeManager.ToggleField(field, webView);
                    break;
                case "rowAngleDrawn":
                    if (field != null)
                        field.AngleOfRows = CalculateRowAngle(message["coordinates"].ToObject<List<List<double>>>());
                    break;
                case "headlandClicked":
                    if (field != null)
                    {
                        // The index is the clicked boundary segment; the field is reposted so the
                        // page redraws its headland marks.
                        field.ToggleHeadlandLine((int)message["index"]);
                        PostField(field);
                    }
                    break;
            }
        }

        /// <summary>
        /// A drawn polygon becomes a field named "Field N" with the first free N. The page never
        /// keeps what was drawn; it shows the field once it gets the field's name back.
        /// </summary>
        private void AddDrawnField(List<List<double>> coordinates)
        {
            // Starts at the count plus one and counts up past taken names: with Field 1 and Field
            // 3 present, Field 3 is tried first and Field 4 is used.
            int number = dataManager.Fields.Count + 1;
            while (dataManager.GetFieldByName($"Field {number}") != null)
            {
                number++;
            }
            var field = new Field { Name = $"Field {number}" };
            // When SetFieldBoundary returns false, the field is dropped before it is added or
            // posted, so the page shows nothing for the drawing.
            if (!field.SetFieldBoundary(coordinates))
            {
                MessageBox.Show("The drawn field is not a valid polygon: its edges must not cross.", "Invalid Field",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            dataManager.Fields.Add(field);
            PostField(field);
        }

        /// <summary>
        /// The compass bearing from the first point to the second, folded into 0–180: the row angle
        /// that GenerateFieldLines takes, where north–south is 0 and east–west is 90.
        /// </summary>
        private static int CalculateRowAngle(List<List<double>> points)
        {
            // Points are [latitude, longitude], and only the first two are read, so at least two
            // are needed. The longitude difference is scaled by the cosine of the start latitude
            // so that both differences measure comparable ground distance.
            double north = points[1][0] - points[0][0];
            double east = (points[1][1] - points[0][1]) * Math.Cos(points[0][0] * Math.PI / 180);
            // Atan2(east, north) measures clockwise from north, from −180 to 180: going north-east
            // by 0.001 degrees each way at 40° latitude gives east 0.000766 and about 37.45°,
            // which rounds to 37.
            double bearing = Math.Atan2(east, north) * 180 / Math.PI;
            // Adding 360 keeps the remainder positive, and % 180 makes a line equal to its
            // reverse: −90 (due west) becomes 90, the same as due east. A bearing just under 180
            // rounds to 180, so the result runs from 0 to 180 inclusive.
            return (int)Math.Round((bearing + 360) % 180);
        }

        /// <summary>
        /// Draws the field on the page, or redraws it with its name and headland segments. Segment
        /// i runs from boundary point i to the next one and is a headland when point i is.
        /// </summary>
        private void PostField(Field field)
        {
            // Coordinates go out as [latitude, longitude] pairs; Newtonsoft uses the anonymous
            // object's member names as the JSON keys.
            string json = JsonConvert.SerializeObject(new
            {
                eventType = "addField",
                id = field.Name,
                coordinates = field.FieldBoundary.Select(c => new[] { c.Latitude, c.Longitude }),
                headlands = field.FieldBoundary.Select(c => c.IsHeadlandCoordinate)
            });
            // Needs CoreWebView2, which exists only after the await in MainForm_Load.
            webView.CoreWebView2.PostWebMessageAsString(json);
        }

        private OperatorImplementPair SelectedPair()
        {
            // Null when nothing is selected, and the management forms then receive that null.
            return pairsListBox.SelectedIndex >= 0 ? timeManager.OperatorImplementPairs[pairsListBox.SelectedIndex] : null;
        }

        private void RefreshPairs()
        {
            // Rebuilt from the pair list each time. Selecting the last item highlights a newly
            // added pair; on an empty list, index −1 clears the selection.
            pairsListBox.Items.Clear();
            foreach (OperatorImplementPair pair in timeManager.OperatorImplementPairs)
            {
                pairsListBox.Items.Add($"{pair.Operator.Name} - {pair.Implement.Name}");
            }
            pairsListBox.SelectedIndex = pairsListBox.Items.Count - 1;
        }

        /// <summary>
        /// The pairs list shows names, which the form may have changed.
        /// </summary>
        private void ShowManagementForm(Form form)
        {
            // Attached before Show so the refresh runs however the form is closed.
            form.FormClosed += (sender, e) => RefreshPairs();
            // Shown modeless with this window as owner, so the main window stays usable while it
            // is open.
            form.Show(this);
        }

        private void fieldsMenuItem_Click(object sender, EventArgs e)
        {
            var form = new FieldManagementForm(dataManager, webView);
            // Each selected field's name before the form opens, so a rename made in the form can
            // be spotted afterwards.
            var selectedNames = timeManager.Fields.ToDictionary(f => f, f => f.Name);
            // The form has already told the map about deleted and renamed fields.
            form.FormClosed += (s, args) =>
            {
                // Drops selections whose field was deleted or renamed; ToList copies the matches
                // so that RemoveField does not change timeManager.Fields while it is being
                // enumerated.
                foreach (Field field in timeManager.Fields.Where(f => !dataManager.Fields.Contains(f) ||
                    (selectedNames.TryGetValue(f, out string name) && name != f.Name)).ToList())
                {
                    timeManager.RemoveField(field, webView, false);
                }
                dataManager.RemoveFieldsFromFieldGroup(webView);
            };
            form.Show(this);
        }

        private void operatorsMenuItem_Click(object sender, EventArgs e)
        {
            ShowManagementForm(new OperatorManagementForm(dataManager));
        }

        private void implementsMenuItem_Click(object sender, EventArgs e)
        {
            ShowManagementForm(new ImplementManagementForm(dataManager, SelectedPair()));
        }

        private void implementPreferencesMenuItem_Click(object sender, EventArgs e)
        {
            ShowManagementForm(new ImplementPreferencesForm(dataManager, SelectedPair()));
        }

        private void importShapefilesMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Shapefiles (*.shp)|*.shp", Multiselect = true, Title = "Import Shapefiles" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Copied before the import so the fields it adds can be found by difference,
                    // and only those are posted to the map.
                    var existingFields = dataManager.Fields.ToList();
                    dataManager.ImportFieldsFromShapeFile(dialog.FileNames.ToList());
                    foreach (Field field in dataManager.Fields.Except(existingFields))
                    {
                        PostField(field);
                    }
                }
            }
        }

        private void addPairButton_Click(object sender, EventArgs e)
        {
            // Needs a selection in both combo boxes; otherwise the click does nothing.
            if (operatorComboBox.SelectedItem is Operator op && implementComboBox.SelectedItem is Implement imp)
            {
                timeManager.OperatorImplementPairs.Add(new OperatorImplementPair(op, imp));
                RefreshPairs();
            }
        }

        private void removePairButton_Click(object sender, EventArgs e)
        {
            if (pairsListBox.SelectedIndex >= 0)
            {
                timeManager.OperatorImplementPairs.RemoveAt(pairsListBox.SelectedIndex);
                RefreshPairs();
            }
        }

        private void rowAngleButton_Click(object sender, EventArgs e)
        {
            if (fieldComboBox.SelectedItem is Field field)
            {
                // Opened modeless for the chosen field's name; the angle is stored when a
                // rowAngleDrawn message for that field arrives.
                new AngleSelectionForm(webView, field.Name).Show(this);
            }
        }

        private void headlandsButton_Click(object sender, EventArgs e)
        {
            if (fieldComboBox.SelectedItem is Field field)
            {
                // JsonConvert.ToString adds the quotes and escapes the name, so quotes or
                // backslashes in a field name keep the JSON valid.
                string json = "{" +
                    "\"eventType\":\"editHeadlands\", " +
                    $"\"id\":{JsonConvert.ToString(field.Name)}" +
                    "}";
                webView.CoreWebView2.PostWebMessageAsString(json);
                new MapSelectionForm(webView, field.Name, "Click the field's boundary segments on the map to mark or unmark them as headlands. " +
                    "After marking, click 'Finish'.", new Size(1024, 150), true).Show(this);
            }
        }

        private void clearHeadlandsButton_Click(object sender, EventArgs e)
        {
            if (fieldComboBox.SelectedItem is Field field)
            {
                // Reposted so the page drops the cleared headland marks.
                field.ClearHeadlandLines();
                PostField(field);
            }
        }

        /// <summary>
        /// The report pads its columns, so it is shown in a monospaced box.
        /// </summary>
        private void estimateButton_Click(object sender, EventArgs e)
        {
            // Each estimate simulates from the start, so the pairs begin with no acres worked.
            timeManager.OperatorImplementPairs = timeManager.OperatorImplementPairs.Select(p => new OperatorImplementPair(p.Operator, p.Implement)).ToList();
            timeManager.InitializeImplementSettings();
            // The work-day box allows 1 to 24 hours in tenths; its decimal value is converted to
            // double for TimeManager.
            string estimate = timeManager.EstimateCompletionTimeHours(startDateTimePicker.Value, (double)workDayHoursNumericUpDown.Value);
            // The report separates lines with \n, on which a Windows text box does not break, so
            // each becomes Environment.NewLine.
            estimateTextBox.Text = estimate.Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// Yes saves everything, No closes without saving and Cancel keeps the window open.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Skipped when another handler has already cancelled, or when dataManager is null
            // because Load closed the form after a failed trial check.
            if (!e.Cancel && dataManager != null && dataManager.HasUnsavedChanges())
            {
                DialogResult dialogResult = MessageBox.Show("Do you want to save changes?", "Save Changes",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (dialogResult == DialogResult.Yes)
                {
                    dataManager.SaveAll();
                }
                else if (dialogResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Disposes of the form's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Docking follows z-order: the web view, added first, is docked last and fills what the
        /// top menu strip and the 460-pixel right side panel leave. The estimate box is monospaced
        /// and unwrapped so the padded columns line up.
        /// </summary>
        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            fieldsMenuItem = new ToolStripMenuItem();
            operatorsMenuItem = new ToolStripMenuItem();
            implementsMenuItem = new ToolStripMenuItem();
            implementPreferencesMenuItem = new ToolStripMenuItem();
            importShapefilesMenuItem = new ToolStripMenuItem();
            webView = new WebView2();
            sidePanel = new Panel();
            pairsLabel = new Label();
            operatorComboBox = new ComboBox();
            implementComboBox = new ComboBox();
            addPairButton = new Button();
            removePairButton = new Button();
            pairsListBox = new ListBox();
            selectedFieldsLabel = new Label();
            selectedFieldsListBox = new ListBox();
            fieldLabel = new Label();
            fieldComboBox = new ComboBox();
            rowAngleButton = new Button();
            headlandsButton = new Button();
            clearHeadlandsButton = new Button();
            startLabel = new Label();
            startDateTimePicker = new DateTimePicker();
            workDayHoursLabel = new Label();
            workDayHoursNumericUpDown = new NumericUpDown();
            estimateButton = new Button();
            estimateTextBox = new TextBox();
            menuStrip.SuspendLayout();
            sidePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)workDayHoursNumericUpDown).BeginInit();
            SuspendLayout();
            // 
            // menuStrip
            // 
            menuStrip.Items.AddRange(new ToolStripItem[] { fieldsMenuItem, operatorsMenuItem, implementsMenuItem, implementPreferencesMenuItem, importShapefilesMenuItem });
            menuStrip.Name = "menuStrip";
            menuStrip.TabIndex = 0;
            // 
            // fieldsMenuItem
            // 
            fieldsMenuItem.Name = "fieldsMenuItem";
            fieldsMenuItem.Text = "Fields";
            fieldsMenuItem.Click += fieldsMenuItem_Click;
            // 
            // operatorsMenuItem
            // 
            operatorsMenuItem.Name = "operatorsMenuItem";
            operatorsMenuItem.Text = "Operators";
            operatorsMenuItem.Click += operatorsMenuItem_Click;
            // 
            // implementsMenuItem
            // 
            implementsMenuItem.Name = "implementsMenuItem";
            implementsMenuItem.Text = "Implements";
            implementsMenuItem.Click += implementsMenuItem_Click;
            // 
            // implementPreferencesMenuItem
            // 
            implementPreferencesMenuItem.Name = "implementPreferencesMenuItem";
            implementPreferencesMenuItem.Text = "Implement Preferences";
            implementPreferencesMenuItem.Click += implementPreferencesMenuItem_Click;
            // 
            // importShapefilesMenuItem
            // 
            importShapefilesMenuItem.Name = "importShapefilesMenuItem";
            importShapefilesMenuItem.Text = "Import Shapefiles";
            importShapefilesMenuItem.Click += importShapefilesMenuItem_Click;
            // 
            // webView
            // 
            webView.Dock = DockStyle.Fill;
            webView.Name = "webView";
            webView.TabIndex = 1;
            // 
            // sidePanel
            // 
            sidePanel.Controls.Add(pairsLabel);
            sidePanel.Controls.Add(operatorComboBox);
            sidePanel.Controls.Add(implementComboBox);
            sidePanel.Controls.Add(addPairButton);
            sidePanel.Controls.Add(removePairButton);
            sidePanel.Controls.Add(pairsListBox);
            sidePanel.Controls.Add(selectedFieldsLabel);
            sidePanel.Controls.Add(selectedFieldsListBox);
            sidePanel.Controls.Add(fieldLabel);
            sidePanel.Controls.Add(fieldComboBox);
            sidePanel.Controls.Add(rowAngleButton);
            sidePanel.Controls.Add(headlandsButton);
            sidePanel.Controls.Add(clearHeadlandsButton);
            sidePanel.Controls.Add(startLabel);
            sidePanel.Controls.Add(startDateTimePicker);
            sidePanel.Controls.Add(workDayHoursLabel);
            sidePanel.Controls.Add(workDayHoursNumericUpDown);
            sidePanel.Controls.Add(estimateButton);
            sidePanel.Controls.Add(estimateTextBox);
            sidePanel.Dock = DockStyle.Right;
            sidePanel.Name = "sidePanel";
            sidePanel.Size = new Size(460, 836);
            sidePanel.TabIndex = 2;
            // 
            // pairsLabel
            // 
            pairsLabel.AutoSize = true;
            pairsLabel.Location = new Point(10, 10);
            pairsLabel.Name = "pairsLabel";
            pairsLabel.Text = "Operator-implement pairs";
            // 
            // operatorComboBox
            // 
            operatorComboBox.DisplayMember = "Name";
            operatorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            operatorComboBox.Location = new Point(10, 35);
            operatorComboBox.Name = "operatorComboBox";
            operatorComboBox.Size = new Size(215, 24);
            operatorComboBox.TabIndex = 0;
            // 
            // implementComboBox
            // 
            implementComboBox.DisplayMember = "Name";
            implementComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            implementComboBox.Location = new Point(235, 35);
            implementComboBox.Name = "implementComboBox";
            implementComboBox.Size = new Size(215, 24);
            implementComboBox.TabIndex = 1;
            // 
            // addPairButton
            // 
            addPairButton.Location = new Point(10, 68);
            addPairButton.Name = "addPairButton";
            addPairButton.Size = new Size(215, 30);
            addPairButton.TabIndex = 2;
            addPairButton.Text = "Add Pair";
            addPairButton.UseVisualStyleBackColor = true;
            addPairButton.Click += addPairButton_Click;
            // 
            // removePairButton
            // 
            removePairButton.Location = new Point(235, 68);
            removePairButton.Name = "removePairButton";
            removePairButton.Size = new Size(215, 30);
            removePairButton.TabIndex = 3;
            removePairButton.Text = "Remove Pair";
            removePairButton.UseVisualStyleBackColor = true;
            removePairButton.Click += removePairButton_Click;
            // 
            // pairsListBox
            // 
            pairsListBox.IntegralHeight = false;
            pairsListBox.Location = new Point(10, 106);
            pairsListBox.Name = "pairsListBox";
            pairsListBox.Size = new Size(440, 80);
            pairsListBox.TabIndex = 4;
            // 
            // selectedFieldsLabel
            // 
            selectedFieldsLabel.AutoSize = true;
            selectedFieldsLabel.Location = new Point(10, 196);
            selectedFieldsLabel.Name = "selectedFieldsLabel";
            selectedFieldsLabel.Text = "Selected fields in work order (click them on the map)";
            // 
            // selectedFieldsListBox
            // 
            selectedFieldsListBox.DisplayMember = "Name";
            selectedFieldsListBox.IntegralHeight = false;
            selectedFieldsListBox.Location = new Point(10, 220);
            selectedFieldsListBox.Name = "selectedFieldsListBox";
            selectedFieldsListBox.Size = new Size(440, 100);
            selectedFieldsListBox.TabIndex = 5;
            // 
            // fieldLabel
            // 
            fieldLabel.AutoSize = true;
            fieldLabel.Location = new Point(10, 330);
            fieldLabel.Name = "fieldLabel";
            fieldLabel.Text = "Field for the row angle and headlands";
            // 
            // fieldComboBox
            // 
            fieldComboBox.DisplayMember = "Name";
            fieldComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            fieldComboBox.Location = new Point(10, 354);
            fieldComboBox.Name = "fieldComboBox";
            fieldComboBox.Size = new Size(440, 24);
            fieldComboBox.TabIndex = 6;
            // 
            // rowAngleButton
            // 
            rowAngleButton.Location = new Point(10, 387);
            rowAngleButton.Name = "rowAngleButton";
            rowAngleButton.Size = new Size(140, 30);
            rowAngleButton.TabIndex = 7;
            rowAngleButton.Text = "Row Angle";
            rowAngleButton.UseVisualStyleBackColor = true;
            rowAngleButton.Click += rowAngleButton_Click;
            // 
            // headlandsButton
            // 
            headlandsButton.Location = new Point(155, 387);
            headlandsButton.Name = "headlandsButton";
            headlandsButton.Size = new Size(140, 30);
            headlandsButton.TabIndex = 8;
            headlandsButton.Text = "Headlands";
            headlandsButton.UseVisualStyleBackColor = true;
            headlandsButton.Click += headlandsButton_Click;
            // 
            // clearHeadlandsButton
            // 
            clearHeadlandsButton.Location = new Point(300, 387);
            clearHeadlandsButton.Name = "clearHeadlandsButton";
            clearHeadlandsButton.Size = new Size(150, 30);
            clearHeadlandsButton.TabIndex = 9;
            clearHeadlandsButton.Text = "Clear Headlands";
            clearHeadlandsButton.UseVisualStyleBackColor = true;
            clearHeadlandsButton.Click += clearHeadlandsButton_Click;
            // 
            // startLabel
            // 
            startLabel.AutoSize = true;
            startLabel.Location = new Point(10, 433);
            startLabel.Name = "startLabel";
            startLabel.Text = "Start";
            // 
            // startDateTimePicker
            // 
            startDateTimePicker.CustomFormat = "MMM dd yyyy  h:mm tt";
            startDateTimePicker.Format = DateTimePickerFormat.Custom;
            startDateTimePicker.Location = new Point(150, 429);
            startDateTimePicker.Name = "startDateTimePicker";
            startDateTimePicker.Size = new Size(300, 24);
            startDateTimePicker.TabIndex = 10;
            // 
            // workDayHoursLabel
            // 
            workDayHoursLabel.AutoSize = true;
            workDayHoursLabel.Location = new Point(10, 467);
            workDayHoursLabel.Name = "workDayHoursLabel";
            workDayHoursLabel.Text = "Work day (hours)";
            // 
            // workDayHoursNumericUpDown
            // 
            workDayHoursNumericUpDown.DecimalPlaces = 1;
            workDayHoursNumericUpDown.Location = new Point(150, 463);
            workDayHoursNumericUpDown.Maximum = new decimal(24);
            workDayHoursNumericUpDown.Minimum = new decimal(1);
            workDayHoursNumericUpDown.Name = "workDayHoursNumericUpDown";
            workDayHoursNumericUpDown.Size = new Size(80, 24);
            workDayHoursNumericUpDown.TabIndex = 11;
            workDayHoursNumericUpDown.Value = new decimal(10);
            // 
            // estimateButton
            // 
            estimateButton.Location = new Point(10, 498);
            estimateButton.Name = "estimateButton";
            estimateButton.Size = new Size(440, 30);
            estimateButton.TabIndex = 12;
            estimateButton.Text = "Estimate";
            estimateButton.UseVisualStyleBackColor = true;
            estimateButton.Click += estimateButton_Click;
            // 
            // estimateTextBox
            // 
            estimateTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            estimateTextBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            estimateTextBox.Location = new Point(10, 536);
            estimateTextBox.Multiline = true;
            estimateTextBox.Name = "estimateTextBox";
            estimateTextBox.ReadOnly = true;
            estimateTextBox.ScrollBars = ScrollBars.Both;
            estimateTextBox.Size = new Size(440, 290);
            estimateTextBox.TabIndex = 13;
            estimateTextBox.WordWrap = false;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1400, 860);
            Controls.Add(webView);
            Controls.Add(sidePanel);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            MinimumSize = new Size(1024, 700);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FieldTime";
            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            sidePanel.ResumeLayout(false);
            sidePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)workDayHoursNumericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
