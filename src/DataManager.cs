/*
 * Keeps the program's fields, field groups, implements and operators in bindable lists, loads them
 * from JSON files in a per-user application-data folder when constructed, and writes them back on
 * request. At each load or save, every list gets a snapshot string made with Newtonsoft; the
 * HasUnsaved methods reserialize the live lists and compare against those snapshots. Saved groups
 * hold copies of fields, which are relinked by name to the Field instances in Fields at load.
 * Operators' implement settings are relinked to loaded implements by type and name, so fields must
 * load before groups and implements before operators. Shapefile import turns polygon records into
 * new fields, skips any that overlap existing fields, and groups the parts of multi-polygon files.
 */
using System.ComponentModel;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json.Linq;
using Microsoft.Web.WebView2.WinForms;

namespace Field_Time
{
    internal class DataManager
    {
        /// <summary>
        /// BindingList raises list-change events for bound controls. LoadFields assigns new
        /// instances to Fields and FieldGroups, and the other loaders do the same when their file
        /// is missing, so bindings should be refreshed after a load.
        /// </summary>
        public BindingList<Field> Fields = new BindingList<Field>();
        public BindingList<FieldGroup> FieldGroups = new BindingList<FieldGroup>();
        public BindingList<Implement> Implements = new BindingList<Implement>();
        public BindingList<Operator> Operators = new BindingList<Operator>();

        /// <summary>
        /// Newtonsoft JSON of each list as it stood at the last load or save. The HasUnsaved
        /// methods compare fresh serializations against these, so any difference, including a mere
        /// reordering, counts as a change.
        /// </summary>
        private string lastSavedFieldsState;
        private string lastSavedFieldGroupsState;
        private string lastSavedImplementsState;
        private string lastSavedOperatorsState;

        /// <summary>
        /// Loading runs in the constructor with no error handling, so an unreadable or malformed
        /// data file throws when the manager is created.
        /// </summary>
        public DataManager()
        {
            LoadAll();
        }

        /// <summary>
        /// Case-insensitive name match that returns the first hit or null, so 'north' finds
        /// 'North'. Both LoadFields relinking and import naming rely on it, which means two fields
        /// differing only by case cannot be told apart here.
        /// </summary>
        public Field GetFieldByName(string fieldName)
        {
            return Fields.FirstOrDefault(f => f.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finds a group by membership through Contains, which depends on group entries being the
        /// same instances held in Fields; LoadFields ensures this by relinking.
        /// </summary>
        public FieldGroup FindGroupForField(Field target)
        {
            return FieldGroups.FirstOrDefault(g => g.Fields.Contains(target));
        }

        /// <summary>
        /// The first field becomes the anchor, and every other one is merged into the anchor's
        /// group in turn, keeping its current name. A null list or one with fewer than two fields
        /// does nothing.
        /// </summary>
        public void GroupDuplicateFields(BindingList<Field> fieldsToGroup, WebView2 webview = null)
        {
            if (fieldsToGroup == null || fieldsToGroup.Count < 2)
            {
                return;
            }
            Field primaryField = fieldsToGroup[0];
            for (int i = 1; i < fieldsToGroup.Count; i++)
            {
                Field newField = fieldsToGroup[i];
                GroupDuplicateField(primaryField, newField, webview, false);
            }
        }

        /// <summary>
        /// Puts field into existingField's group, first creating a group named after existingField
        /// if it has none. It also absorbs any group that field already belongs to and adds field
        /// to Fields when absent. Returns false only when the two already share a group.
        /// </summary>
        public bool GroupDuplicateField(Field existingField, Field field, WebView2 webview = null, bool updateFieldName = true)
        {
            FieldGroup existingGroup = FindGroupForField(existingField);
            if (existingGroup == null)
            {
                existingGroup = new FieldGroup
                {
                    GroupName = existingField.Name,
                    Fields = new BindingList<Field> { existingField }
                };
                FieldGroups.Add(existingGroup);
            }

            // Looked up after the anchor group exists, so when field and existingField are the
            // same object this finds that same group and the call returns false.
            FieldGroup newFieldGroup = FindGroupForField(field);
            if (newFieldGroup != null && newFieldGroup == existingGroup)
            {
                return false;
            }

            // Members of field's old group move over without duplicates, and the old group is
            // removed, so a field stays in at most one group.
            if (newFieldGroup != null)
            {
                foreach (Field f in newFieldGroup.Fields)
                {
                    if (!existingGroup.Fields.Contains(f))
                        existingGroup.Fields.Add(f);
                }
                FieldGroups.Remove(newFieldGroup);
            }

            if (!existingGroup.Fields.Contains(field))
                existingGroup.Fields.Add(field);

            // Built before field may be added to Fields, so field's own current name is included;
            // the comparison is case-sensitive, unlike GetFieldByName.
            var existingNames = new HashSet<string>(Fields.Select(f => f.Name));

            if (updateFieldName)
            {
                string baseName = existingGroup.GroupName;
                int counter = 1;
                string candidateName;

                // Tries base_1, base_2 and so on until a name is unused. Example: group 'North'
                // holding fields 'North' and 'North_1' gives field the name 'North_2'. The base is
                // the group name, which can differ from existingField.Name when the group already
                // existed.
                do
                {
                    candidateName = $"{baseName}_{counter}";
                    counter++;
                } while (existingNames.Contains(candidateName));

                field.Name = candidateName;
            }

            if (!Fields.Contains(field))
            {
                Fields.Add(field);
            }

            return true;
        }

        /// <summary>
        /// Tidies groups after fields were deleted from Fields. Every group member no longer in
        /// Fields is removed, and a group left with a single member is dropped entirely, leaving
        /// that member ungrouped.
        /// </summary>
        public void RemoveFieldsFromFieldGroup(WebView2 webView)
        {
            var removedFields = FieldGroups
                .SelectMany(group => group.Fields)
                .Where(field => !Fields.Contains(field))
                .ToList();

            // Iterates a copy so FieldGroups.Remove is allowed inside the loop; after a group is
            // dropped, the break skips the rest of the removed fields for it.
            foreach (var group in FieldGroups.ToList())
            {
                foreach (var field in removedFields)
                {
                    if (group.Fields.Contains(field))
                    {
                        group.Fields.Remove(field);

                        if (group.Fields.Count == 1)
                        {
                            FieldGroups.Remove(group);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each .shp path, reads its polygons with NetTopologySuite and creates one Field per
        /// polygon part unless that part overlaps an existing field. A single message box then
        /// summarizes imported, skipped and failed files and polygons.
        /// </summary>
        public void ImportFieldsFromShapeFile(List<string> shapeFiles)
        {
            int processedCount = 0;
            int importedCount = 0;
            int importedFileCount = 0;
            int skippedMissingComponents = 0;
            int skippedOverlap = 0;
            int failedRead = 0;
            int skippedAllOverlap = 0;
            // Checked in this order: the first candidate present in the .dbf header
            // (case-insensitive) supplies names, so 'Field' wins over 'ID' when both exist.
            var possibleFieldNameColumns = new[]
            {
                "Field", "FieldName", "Name", "FIELD", "FIELD_NAME", "ID", "FIELD_ID"
            };

            foreach (var shp in shapeFiles)
            {
                processedCount++;
                string importedGroupName = "Unnamed Field";
                // ShapefileDataReader needs the sibling .dbf and .shx files, so a file missing
                // either one is counted and skipped before any read.
                string dbfPath = Path.ChangeExtension(shp, ".dbf");
                string shxPath = Path.ChangeExtension(shp, ".shx");
                if (!File.Exists(dbfPath) || !File.Exists(shxPath))
                {
                    skippedMissingComponents++;
                    continue;
                }

                // One exterior ring per polygon part, in read order across all records of the
                // file.
                var extractedPolygons = new List<List<List<double>>>();

                bool foundValidPolygon = false;

                try
                {
                    using (var shpReader = new ShapefileDataReader(shp, GeometryFactory.Default))
                    {
                        int fieldNameColumn = -1;
                        var header = shpReader.DbaseHeader;

                        foreach (var possibleName in possibleFieldNameColumns)
                        {
                            for (int i = 0; i < header.NumFields; i++)
                            {
                                if (string.Equals(header.Fields[i].Name, possibleName, StringComparison.OrdinalIgnoreCase))
                                {
                                    fieldNameColumn = i;
                                    break;
                                }
                            }
                            if (fieldNameColumn >= 0) break;
                        }

                        // Every record with a non-null name value overwrites importedGroupName, so
                        // the name from the last such record is used for all polygons of this
                        // file. Without a name column, they are all 'Unnamed Field'.
                        while (shpReader.Read())
                        {
                            var geometry = shpReader.Geometry;
                            if (geometry == null)
                                continue;

                            // Reader ordinal 0 is the geometry, so header field i is ordinal i + 1.
                            if (fieldNameColumn >= 0 && !shpReader.IsDBNull(fieldNameColumn + 1))
                                importedGroupName = shpReader.GetString(fieldNameColumn + 1);

                            // Only polygonal geometry is used, and points or lines are ignored. A
                            // MultiPolygon contributes one entry per part, so one record can
                            // become several fields.
                            if (geometry is Polygon polygon)
                            {
                                extractedPolygons.Add(ExtractCoordinates(polygon));
                                foundValidPolygon = true;
                            }
                            else if (geometry is MultiPolygon multiPolygon)
                            {
                                foreach (Polygon p in multiPolygon.Geometries)
                                {
                                    extractedPolygons.Add(ExtractCoordinates(p));
                                    foundValidPolygon = true;
                                }
                            }
                        }

                        // A readable file with no polygons is counted together with the files
                        // missing components in the summary.
                        if (!foundValidPolygon)
                        {
                            skippedMissingComponents++;
                            continue;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any read error counts the file as failed and moves on to the next one.
                    // Nothing from that file has been added to Fields at this point.
                    failedRead++;
                    continue;
                }

                bool anyImportedFromFile = false;
                var importedFromFile = new List<Field>();
                // Part 0 uses the base name and part i uses name_i; then _1, _2 and so on are
                // appended until GetFieldByName finds nothing. Example: with 'Smith' already
                // present and two parts, part 0 becomes 'Smith_1'. Part 1, whose base 'Smith_1'
                // now exists, becomes 'Smith_1_1'.
                for (int i = 0; i < extractedPolygons.Count; i++)
                {
                    string baseName = (i == 0) ? importedGroupName : $"{importedGroupName}_{i}";
                    string newName = baseName;
                    int duplicateCounter = 1;
                    while (GetFieldByName(newName) != null)
                    {
                        newName = $"{baseName}_{duplicateCounter}";
                        duplicateCounter++;
                    }
                    baseName = newName;

                    // A throwaway field carries the boundary into the overlap test, which is given
                    // this DataManager. On a hit the part is counted and skipped, and no field is
                    // added for it.
                    var polyField = new Field { Name = baseName };
                    polyField.SetFieldBoundary(extractedPolygons[i]);

                    var overlappingField = CoordinateGeometryHandler.GetOverlappingField(polyField, this, 0.5);
                    if (overlappingField != null)
                    {
                        skippedOverlap++;
                        continue;
                    }

                    // The field that is kept is built afresh from the same name and ring rather
                    // than by reusing the test instance.
                    var newField = new Field { Name = baseName };
                    newField.SetFieldBoundary(extractedPolygons[i]);
                    Fields.Add(newField);
                    importedFromFile.Add(newField);
                    importedCount++;
                    anyImportedFromFile = true;

                    // Multi-part files are grouped under the record name, reusing any group with
                    // that name (case-insensitive), so later imports with the same name join the
                    // same group. A single-part file creates no group.
                    if (extractedPolygons.Count > 1)
                    {
                        var fieldGroup = FieldGroups.FirstOrDefault(g =>
                            g.GroupName.Equals(importedGroupName, StringComparison.OrdinalIgnoreCase));
                        if (fieldGroup == null)
                        {
                            fieldGroup = new FieldGroup
                            {
                                GroupName = importedGroupName,
                                Fields = new BindingList<Field>()
                            };
                            FieldGroups.Add(fieldGroup);
                        }

                        // Only the fields imported from this file join its group.
                        var fieldsToGroup = importedFromFile
                            .Where(f => !fieldGroup.Fields.Contains(f));

                        foreach (var field in fieldsToGroup)
                        {
                            fieldGroup.Fields.Add(field);
                        }
                        if (!fieldGroup.Fields.Contains(newField))
                            fieldGroup.Fields.Add(newField);
                    }
                }

                // A file counts as imported if at least one part survived; otherwise every one of
                // its polygons overlapped an existing field.
                if (anyImportedFromFile)
                    importedFileCount++;
                else
                    skippedAllOverlap++;
            }

            string message =
                $"Processed {processedCount} shapefile(s).\n" +
                $"Imported {importedFileCount} file(s) with {importedCount} polygon(s).";

            if (skippedMissingComponents > 0)
                message += $"\nSkipped {skippedMissingComponents} file(s) due to missing .shp/.shx/.dbf components.";
            if ((skippedAllOverlap + skippedOverlap) > 0)
                message += $"\nSkipped {skippedOverlap} polygon(s) that overlap existing fields, and {skippedAllOverlap} file(s) because all polygons overlap existing fields.";
            if (failedRead > 0)
                message += $"\nFailed to read {failedRead} file(s).";

            var iconType = MessageBoxIcon.Information;
            // The warning icon appears only when nothing was imported and at least one file failed
            // to read. Overlaps or missing components alone keep the information icon.
            if (importedCount == 0 && failedRead > 0)
                iconType = MessageBoxIcon.Warning;

            MessageBox.Show(message, "Import Summary", MessageBoxButtons.OK, iconType);
        }

        /// <summary>
        /// Returns the exterior ring as [latitude, longitude] pairs (Y before X), the shape passed
        /// to SetFieldBoundary. Interior rings (holes) are dropped, and the ring's closing point,
        /// which repeats the first, is kept.
        /// </summary>
        private List<List<double>> ExtractCoordinates(Polygon polygon)
        {
            var coordinates = new List<List<double>>();
            foreach (var coord in polygon.ExteriorRing.Coordinates)
            {
                coordinates.Add(new List<double> { coord.Y, coord.X });
            }
            return coordinates;
        }

        // -------------------- Save/Load Methods --------------------
        public void LoadFields()
        {
            // Files live in the per-user roaming application-data folder under AppInfo.AppName. A
            // missing file yields an empty list rather than an error.
            string appFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                AppInfo.AppName);
            string fieldsFilePath = Path.Combine(appFolder, "FieldData.json");

            if (File.Exists(fieldsFilePath))
            {
                string json = File.ReadAllText(fieldsFilePath);
                // System.Text.Json reads the file, but the snapshot uses Newtonsoft, so change
                // tracking always compares Newtonsoft output with Newtonsoft output.
                Fields = JsonSerializer.Deserialize<BindingList<Field>>(json);
            }
            else
            {
                Fields = new BindingList<Field>();
            }
            lastSavedFieldsState = Newtonsoft.Json.JsonConvert.SerializeObject(Fields);

            // Groups are read after Fields because each saved member is only a copy. Each is
            // replaced by the Fields entry with the same name, and members whose name no longer
            // exists are dropped, so Contains checks elsewhere work on shared instances.
            string fgPath = Path.Combine(appFolder, "FieldGroups.json");
            if (File.Exists(fgPath))
            {
                string json = File.ReadAllText(fgPath);
                var groupsInFile = JsonSerializer.Deserialize<List<FieldGroup>>(json) ?? new List<FieldGroup>();
                foreach (var grp in groupsInFile)
                {
                    var linked = new BindingList<Field>();
                    foreach (var savedField in grp.Fields)
                    {
                        var realField = GetFieldByName(savedField.Name);
                        if (realField != null)
                        {
                            linked.Add(realField);
                        }
                    }
                    grp.Fields = linked;
                }
                FieldGroups = new BindingList<FieldGroup>(groupsInFile);
            }
            else
            {
                FieldGroups = new BindingList<FieldGroup>();
            }
            lastSavedFieldGroupsState = Newtonsoft.Json.JsonConvert.SerializeObject(FieldGroups);
        }

        public void SaveFields()
        {
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.AppName);
            // Created here because the load methods only read and never create the folder.
            Directory.CreateDirectory(appFolder);
            string filePath = Path.Combine(appFolder, "FieldData.json");
            var fieldsList = Fields.ToList();
            // The file is written sorted by name, but the snapshot below uses the in-memory order
            // so it matches what HasUnsavedFieldChanges serializes later.
            var sortedFieldsForJson = fieldsList.OrderBy(f => f.Name).ToList();
            string jsonString = JsonSerializer.Serialize(sortedFieldsForJson);
            File.WriteAllText(filePath, jsonString);
            lastSavedFieldsState = Newtonsoft.Json.JsonConvert.SerializeObject(fieldsList);

            string fgPath = Path.Combine(appFolder, "FieldGroups.json");
            var groupList = FieldGroups.ToList();

            // Groups are written as copies, with members sorted by name and groups sorted by
            // GroupName. On reload only the member names matter, since LoadFields relinks by name.
            var groupsForJson = groupList
                .Select(g => new FieldGroup
                {
                    GroupName = g.GroupName,
                    Fields = new BindingList<Field>(
                        g.Fields.ToList().OrderBy(f => f.Name).ToList()
                    )
                })
                .OrderBy(g => g.GroupName)
                .ToList();

            string fgJson = JsonSerializer.Serialize(groupsForJson);
            File.WriteAllText(fgPath, fgJson);

            lastSavedFieldGroupsState = Newtonsoft.Json.JsonConvert.SerializeObject(groupList);
        }

        /// <summary>
        /// Removes the operator and immediately rewrites OperatorData.json, so the deletion is
        /// saved without SaveAll and the operator snapshot is reset.
        /// </summary>
        public void DeleteOperator(Operator op)
        {
            Operators.Remove(op);
            SaveOperators();
        }

        /// <summary>
        /// Expects an array of {Name, ImplementSettings: [{Implement, Settings}]} objects as
        /// written by SaveOperators. It must run after LoadImplements, because each settings entry
        /// is attached to an already loaded implement, matched by type string and by Settings.Name.
        /// </summary>
        public void LoadOperators()
        {
            string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.AppName);
            string operatorsFilePath = Path.Combine(appFolder, "OperatorData.json");

            if (File.Exists(operatorsFilePath))
            {
                var jsonString = File.ReadAllText(operatorsFilePath);
                var deserializedOperators = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(jsonString);

                Operators.Clear();
                foreach (var operatorData in deserializedOperators)
                {
                    var operatorObj = new Operator
                    {
                        Name = operatorData["Name"].GetString(),
                        ImplementSettings = new Dictionary<Implement, ImplementSettings>()
                    };

                    // Deserialize ImplementSettings as a Dictionary<Implement, ImplementSettings>
                    JsonElement implementSettingsElement = operatorData["ImplementSettings"];

                    // First, deserialize as a list of dictionaries (each containing Implement and Settings)
                    var tempList = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(implementSettingsElement.ToString());

                    // Entries whose implement is not found are dropped silently. A Settings object
                    // without Name throws and aborts the whole load, and two entries for the same
                    // implement make Dictionary.Add throw.
                    foreach (var item in tempList)
                    {
                        // Deserialize Implement and ImplementSettings from the dictionary
                        string implementType = item["Implement"].GetString();
                        JsonElement settingsElement = item["Settings"];
                        string implementName = settingsElement.TryGetProperty("Name", out var nameElement)
                        ? nameElement.GetString() 
                        : throw new ArgumentException("Name property is missing or not a valid string.");

                        // Deserialize the Implement object based on its type and match it by type and name
                        var implement = Implements.FirstOrDefault(i => i.GetType().ToString() == implementType && i.Name == implementName);

                        if (implement != null)
                        {
                            // Deserialize the ImplementSettings as the appropriate derived class
                            ImplementSettings settings = DeserializeImplementSettings(item["Settings"].ToString(), implementType);
                            settings.SetImplement(implement); // Reassign the Implement object at runtime

                            // Add the deserialized settings to the Operator's ImplementSettings dictionary
                            operatorObj.ImplementSettings.Add(implement, settings);
                        }
                    }

                    Operators.Add(operatorObj);
                }
            }
            else
            {
                // Without a file the list is replaced rather than cleared.
                Operators = new BindingList<Operator>();
            }

            lastSavedOperatorsState = Newtonsoft.Json.JsonConvert.SerializeObject(Operators);
        }

        /// <summary>
        /// Picks the concrete settings class from the full type name stored with each entry; for
        /// example, 'Field_Time.Planter' gives PlanterSettings. Any other type name is read as
        /// plain ImplementSettings, so only base-class properties are filled.
        /// </summary>
        private ImplementSettings DeserializeImplementSettings(string jsonString, string implementType)
        {
            if (implementType == "Field_Time.Combine") return JsonSerializer.Deserialize<CombineSettings>(jsonString);
            if (implementType == "Field_Time.Planter") return JsonSerializer.Deserialize<PlanterSettings>(jsonString);
            if (implementType == "Field_Time.Sprayer") return JsonSerializer.Deserialize<SprayerSettings>(jsonString);
            if (implementType == "Field_Time.Tillage") return JsonSerializer.Deserialize<TillageSettings>(jsonString);
            return JsonSerializer.Deserialize<ImplementSettings>(jsonString); // fallback
        }

        /// <summary>
        /// Operators are written sorted by name, and their settings sorted by settings Name.
        /// LoadOperators compares the Implement string with each implement's GetType().ToString(),
        /// so the two must agree for settings to be restored.
        /// </summary>
        public void SaveOperators()
        {
            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.AppName);
            Directory.CreateDirectory(appFolder);
            string operatorsFilePath = Path.Combine(appFolder, "OperatorData.json");

            var sortedOps = Operators.OrderBy(op => op.Name).ToList();
            var operatorsToSerialize = sortedOps.Select(operatorObj => new
            {
                operatorObj.Name,
                ImplementSettings = operatorObj.ImplementSettings
                    .OrderBy(kvp => kvp.Value.Name)
                    .Select(kvp => new
                    {
                        Implement = kvp.Key.ToString(),
                        Settings = SerializeImplementSettings(kvp.Value)
                    }).ToList()
            }).ToList();

            var settings = new JsonSerializerOptions { WriteIndented = true };
            string jsonString = JsonSerializer.Serialize(operatorsToSerialize, settings);

            // The snapshot is taken from the unsorted in-memory list before writing, matching what
            // HasUnsavedOperatorChanges compares against.
            string currentMemoryState = Newtonsoft.Json.JsonConvert.SerializeObject(Operators);
            File.WriteAllText(operatorsFilePath, jsonString);
            lastSavedOperatorsState = currentMemoryState;
        }

        /// <summary>
        /// Flattens the settings into a name-to-value dictionary over the public properties of the
        /// runtime type, so subclass properties are included. Properties marked with
        /// System.Text.Json's JsonIgnore are left out.
        /// </summary>
        private object SerializeImplementSettings(ImplementSettings implementSettings)
        {
            var properties = implementSettings.GetType().GetProperties();
            var dict = new Dictionary<string, object>();
            foreach (var prop in properties)
            {
                if (!prop.GetCustomAttributes(typeof(System.Text.Json.Serialization.JsonIgnoreAttribute), true).Any())
                {
                    dict[prop.Name] = prop.GetValue(implementSettings);
                }
            }
            return dict;
        }

        /// <summary>
        /// Like DeleteOperator, this saves at once through SaveImplements, which refreshes the
        /// implement snapshot.
        /// </summary>
        public void DeleteImplement(Implement implement)
        {
            Implements.Remove(implement); // Remove target from list
            SaveImplements(); // Save the updated list to the file
        }

        /// <summary>
        /// Each entry is a {Type, Data} wrapper. Data comes back as a JsonElement because it is
        /// declared as object, and its raw text is deserialized into the class named by Type.
        /// Entries with any other Type value are skipped.
        /// </summary>
        public void LoadImplements()
        {
            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.AppName);
            string implementsFilePath = Path.Combine(appFolder, "ImplementsData.json");

            if (File.Exists(implementsFilePath))
            {
                var jsonString = File.ReadAllText(implementsFilePath);
                var deserializedImplements = JsonSerializer.Deserialize<List<ImplementData>>(jsonString);

                Implements.Clear();
                foreach (var implementData in deserializedImplements)
                {
                    if (implementData.Type == "Combine")
                    {
                        Implements.Add(JsonSerializer.Deserialize<Combine>(implementData.Data.ToString()));
                    }
                    else if (implementData.Type == "Planter")
                    {
                        Implements.Add(JsonSerializer.Deserialize<Planter>(implementData.Data.ToString()));
                    }
                    else if (implementData.Type == "Sprayer")
                    {
                        Implements.Add(JsonSerializer.Deserialize<Sprayer>(implementData.Data.ToString()));
                    }
                    else if (implementData.Type == "Tillage")
                    {
                        Implements.Add(JsonSerializer.Deserialize<Tillage>(implementData.Data.ToString()));
                    }
                }
            }
            else
            {
                Implements = new BindingList<Implement>();
            }

            lastSavedImplementsState = Newtonsoft.Json.JsonConvert.SerializeObject(Implements);
        }

        public void SaveImplements()
        {
            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppInfo.AppName);
            Directory.CreateDirectory(appFolder);
            string implementsFilePath = Path.Combine(appFolder, "ImplementsData.json");

            // Each implement is wrapped with a Type tag and a Data property typed as its concrete
            // class, so the serializer writes the subclass properties. Implements of any other
            // class are not written.
            var sortedImplements = Implements.OrderBy(imp => imp.Name).ToList();
            var implementsToSerialize = new List<object>();
            foreach (Implement implement in sortedImplements)
            {
                if (implement is Combine combine)
                {
                    implementsToSerialize.Add(new { Type = "Combine", Data = combine });
                }
                else if (implement is Planter planter)
                {
                    implementsToSerialize.Add(new { Type = "Planter", Data = planter });
                }
                else if (implement is Sprayer sprayer)
                {
                    implementsToSerialize.Add(new { Type = "Sprayer", Data = sprayer });
                }
                else if (implement is Tillage tillage)
                {
                    implementsToSerialize.Add(new { Type = "Tillage", Data = tillage });
                }
            }

            var settings = new JsonSerializerOptions { WriteIndented = true };
            string jsonString = JsonSerializer.Serialize(implementsToSerialize, settings);

            string currentMemoryState = Newtonsoft.Json.JsonConvert.SerializeObject(Implements);

            File.WriteAllText(implementsFilePath, jsonString);
            lastSavedImplementsState = currentMemoryState;
        }

        /// <summary>
        /// Serializes the live Fields and FieldGroups and compares them with the snapshots. Editing
        /// a value and then restoring it by hand therefore reads as no change.
        /// </summary>
        public bool HasUnsavedFieldChanges()
        {
            string currentFields = Newtonsoft.Json.JsonConvert.SerializeObject(Fields);
            bool fieldsChanged = (currentFields != lastSavedFieldsState);

            string currentGroups = Newtonsoft.Json.JsonConvert.SerializeObject(FieldGroups);
            bool groupsChanged = (currentGroups != lastSavedFieldGroupsState);

            return fieldsChanged || groupsChanged;
        }

        public bool HasUnsavedOperatorChanges()
        {
            string currentOperators = Newtonsoft.Json.JsonConvert.SerializeObject(Operators);
            return currentOperators != lastSavedOperatorsState;
        }

        public bool HasUnsavedImplementChanges()
        {
            string currentImplements = Newtonsoft.Json.JsonConvert.SerializeObject(Implements);
            return currentImplements != lastSavedImplementsState;
        }

        /// <summary>
        /// True if any of the three areas differs from its last load or save.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            return HasUnsavedFieldChanges() || HasUnsavedOperatorChanges() || HasUnsavedImplementChanges();
        }

        /// <summary>
        /// Each area goes to its own file, and each save refreshes only its own snapshot.
        /// </summary>
        public void SaveAll()
        {
            SaveFields();
            SaveImplements();
            SaveOperators();
        }

        /// <summary>
        /// Order matters: LoadOperators looks up implements in Implements, so it must follow
        /// LoadImplements. Groups are relinked inside LoadFields itself.
        /// </summary>
        public void LoadAll()
        {
            LoadFields();
            LoadImplements();
            LoadOperators();
        }

        public void SaveActualFieldCompletionTime(Operator op, Implement implement, Field field) {}

        public void LoadActualFieldCompletionTime(Operator op, Implement implement, Field field) {}

        public void SaveScenario(TimeManager timeManager) {}

        public TimeManager LoadScenario()
        {
            return new TimeManager();
        }

        /// <summary>
        /// Shape of each ImplementsData.json entry: Type is the class tag ('Combine', 'Planter',
        /// 'Sprayer' or 'Tillage') and Data holds the implement's JSON.
        /// </summary>
        public class ImplementData
        {
            public string Type { get; set; }
            public object Data { get; set; }
        }
    }
}
