/*
 * Keeps the selected fields and their generated work lines, and estimates when a set of
 * operator-implement pairs will finish them in list order, returning a formatted text report. For
 * each field, EstimateCompletionTimeHours builds the field lines and times the lines, corners and
 * road travel for each pair. SetupBreakSchedule then derives each pair's work rate and its refill
 * or dump breaks. An event simulation runs on a shared clock, splitting acres among working pairs
 * by rate while a priority queue starts and ends breaks. AddField must create a field's line list
 * before lines are built, and each operator must hold settings for its implement, which
 * InitializeImplementSettings supplies.
 */
using NetTopologySuite.Geometries;
using System.ComponentModel;
using System.Text;
using Microsoft.Web.WebView2.WinForms;

namespace Field_Time
{
    internal class TimeManager
    {
        /// <summary>
        /// Starts at the refill label length plus three; SetLabelWidth overwrites it at the start
        /// of every estimate.
        /// </summary>
        private int labelWidth = REFILL_STRING.Length + 3;
        private const int SECONDS_PER_MINUTE = 60;
        private const int MINUTES_PER_HOUR = 60;
        /// <summary>
        /// Several durations are stored in seconds or minutes and divided by these constants to get
        /// hours.
        /// </summary>
        private const int SECONDS_PER_HOUR = SECONDS_PER_MINUTE * MINUTES_PER_HOUR;
        private const string COMPLETION_TIME_STRING = "Completion Time: ";
        private const string REFILL_STRING = "Refill";
        private const int INDENT_WIDTH = 4;
        private const int VALUE_WIDTH = 8;
        public double PercentComplete { get; set; }
        public double TimeToCompleteHours { get; set; }
        /// <summary>
        /// BindingList raises change notifications, so UI bound to it follows adds and removes; the
        /// list order is the order in which the estimate visits fields.
        /// </summary>
        public BindingList<Field> Fields = new BindingList<Field>();
        /// <summary>
        /// Holds one line list per selected field; AddField creates the entry and RemoveField drops
        /// it, so indexing it for an unselected field throws KeyNotFoundException.
        /// </summary>
        public Dictionary<Field, List<FieldLine>> FieldLines { get; set; } = new Dictionary<Field, List<FieldLine>>();
        public List<OperatorImplementPair> OperatorImplementPairs { get; set; } = new List<OperatorImplementPair>();


        /// <summary>
        /// Gives each operator a settings object matching the concrete implement type the first
        /// time a pair is seen; existing entries are left untouched, so repeat calls keep earlier
        /// values. The typed casts in CreateFieldLines, SetupBreakSchedule and the estimate depend
        /// on this match.
        /// </summary>
        public void InitializeImplementSettings()
        {
            foreach (var pair in OperatorImplementPairs)
            {
                Operator op = pair.Operator;
                Implement imp = pair.Implement;
                if (!op.ImplementSettings.ContainsKey(imp))
                {
                    ImplementSettings settings;
                    if (imp is Planter)
                    {
                        settings = new PlanterSettings();
                    }
                    else if (imp is Combine)
                    {
                        settings = new CombineSettings();
                    }
                    else if (imp is Sprayer)
                    {
                        settings = new SprayerSettings();
                    }
                    else if (imp is Tillage)
                    {
                        settings = new TillageSettings();
                    }
                    else
                    {
                        settings = new ImplementSettings();
                    }
                    settings.SetImplement(imp);
                    op.ImplementSettings.Add(imp, settings);
                }
            }
        }

        /// <summary>
        /// Returns true when the field was added and false when it was removed, so the caller
        /// learns the field's new state.
        /// </summary>
        public bool ToggleField(Field field, WebView2 webView)
        {
            if (!Fields.Contains(field))
            {
                AddField(field, webView);
                return true;
            }
            else
            {
                RemoveField(field, webView);
                return false;
            }
        }

        public void AddField(Field field, WebView2 webView)
        {
            // The Contains check makes a second add a no-op, which keeps the existing line list
            // and sends no duplicate map message.
            if (!Fields.Contains(field))
            {
                Fields.Add(field);
                FieldLines[field] = new List<FieldLine>();

                // Add field boundary to the webview
                string json = "{" +
                    "\"eventType\":\"fieldSelected\", " +
                    $"\"id\":{Newtonsoft.Json.JsonConvert.ToString(field.Name)}" +
                    "}";

                // JsonConvert.ToString yields a quoted, escaped JSON string, so names containing
                // quotes or backslashes still form valid JSON.
                webView.CoreWebView2.PostWebMessageAsString(json);
            }
        }

        /// <summary>
        /// Removing an absent field leaves both collections unchanged; pass false for
        /// sendDeleteMessageToMap to update only the local lists.
        /// </summary>
        public void RemoveField(Field field, WebView2 webView, bool sendDeleteMessageToMap = true)
        {
            Fields.Remove(field);
            FieldLines.Remove(field);
            if (sendDeleteMessageToMap)
            {
                // Remove field boundary from the webview
                string json = "{" +
                    "\"eventType\":\"fieldDeselected\", " +
                    $"\"id\":{Newtonsoft.Json.JsonConvert.ToString(field.Name)}" +
                    "}";

                webView.CoreWebView2.PostWebMessageAsString(json);
            }
        }

        /// <summary>
        /// Rebuilds the field's lines for one operator-implement pair, replacing any previous
        /// lines; nothing happens when the field or implement is null. The field must already have
        /// a FieldLines entry and the operator must hold settings for the implement.
        /// </summary>
        public void CreateFieldLines(Field field, (Operator, Implement) pair)
        {
            if (field != null && pair.Item2 != null)
            {
                Implement implement = pair.Item2;
                Operator op = pair.Item1;
                FieldLines[field].Clear();

                // Counts stay zero for any setting an implement type lacks: sprayers set only
                // wraps, combines only headland passes, and other implements none.
                UInt32 numHeadlands = 0;
                UInt32 numPassesOnNonHeadlands = 0;
                Byte numFieldWraps = 0;
                if (implement is Combine combine)
                {
                    numHeadlands = ((CombineSettings)op.ImplementSettings[combine]).NumberHeadlandPasses;
                }
                else if (implement is Planter planter)
                {
                    numHeadlands = ((PlanterSettings)op.ImplementSettings[planter]).NumberHeadlandPasses;
                    numPassesOnNonHeadlands = ((PlanterSettings)op.ImplementSettings[planter]).NumberPassesOnNonHeadlands;
                }
                else if (implement is Sprayer sprayer)
                {
                    numFieldWraps = ((SprayerSettings)op.ImplementSettings[sprayer]).NumberFieldWraps;
                }
                else if (implement is Tillage tillage)
                {
                    numHeadlands = ((TillageSettings)op.ImplementSettings[tillage]).NumberHeadlandPasses;
                    numPassesOnNonHeadlands = ((TillageSettings)op.ImplementSettings[tillage]).NumberPassesOnNonHeadlands;
                }
                // The working angle is the field's row angle plus the operator's angle relative to
                // the rows, e.g. rows at 30 with a setting of 90 gives 120.
                foreach (List<FieldCoordinate> lineCoords in CoordinateGeometryHandler.GenerateFieldLines(field, implement.Width, (field.AngleOfRows + op.ImplementSettings[implement].AngleWorkedRelativeToRow), numHeadlands, numPassesOnNonHeadlands, numFieldWraps))
                {
                    // Lines with fewer than two coordinates are dropped; longer ones collapse to a
                    // straight segment from the first to the last coordinate.
                    if (lineCoords.Count >= 2)
                    {
                        FieldLine line = new FieldLine(lineCoords.First(), lineCoords.Last());
                        FieldLines[field].Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Walks Fields in list order, using TimeToCompleteHours as the running clock in hours from
        /// startTime, and returns a multi-line report; workDayHours turns clock values into
        /// calendar times through GetElapsedTimeFormatted.
        /// </summary>
        public string EstimateCompletionTimeHours(DateTime startTime, double workDayHours)
        {
            // Label width must be set before any FormatRow call so that every row lines up.
            SetLabelWidth();
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                // The clock restarts at zero on each call.
                TimeToCompleteHours = 0;
                double totalAcresWorked = 0;
                // Gallon and bushel totals stay zero here; SetEndOfEstimateOutputData derives them
                // from each pair's AcresCompleted.
                double totalGallonsUsed = 0;
                double totalBushelsHarvested = 0;
                double totalTimeSpentDumping_Hours = 0;
                Field? prevField = null;
                for (int i = 0; i < Fields.Count; i++)
                {
                    Field field = Fields[i];
                    stringBuilder.Append($"\n{field.Name}:");
                    // Refill rows are gathered here during the simulation and appended after the
                    // arrival row, before the completion row.
                    StringBuilder earlyOperatorOutput = new StringBuilder();
                    totalAcresWorked += field.Acres;
                    double travelTime_Hours = 0;
                    double turnAroundTime_Hours = 0;
                    for (int j = 0; j < OperatorImplementPairs.Count; j++)
                    {
                        Operator op = OperatorImplementPairs[j].Operator;
                        Implement imp = OperatorImplementPairs[j].Implement;
                        // Pairs with a zero or negative efficiency factor or target speed are
                        // skipped in planning, which also keeps the efficiency division below from
                        // dividing by zero.
                        if (op != null && imp != null && op.ImplementSettings[imp].EfficiencyFactor > 0 && op.ImplementSettings[imp].TargetSpeed > 0)
                        {
                            // Turns efficiency into a time penalty: an efficiency of 0.8 gives (1
                            // - 0.8) / 0.8 = 0.25, so planned times are multiplied by 1.25, the
                            // same as dividing them by 0.8.
                            double percentIncreaseFromOperatorEfficiency = (1 - op.ImplementSettings[imp].EfficiencyFactor) / op.ImplementSettings[imp].EfficiencyFactor;
                            double travelTime = 0;
                            // Lines are regenerated for each pair because implement width and
                            // working angle differ from pair to pair.
                            CreateFieldLines(field, (op, imp));
                            if (i > 0)
                            {
                                prevField = Fields[i - 1];
                                travelTime = CalculateTravelTime(prevField, field, op, imp);
                                travelTime = travelTime * (1 + percentIncreaseFromOperatorEfficiency);
                                // The clock later advances by the slowest pair's travel time, so
                                // work on the field begins only when the last pair could arrive.
                                if (travelTime > travelTime_Hours)
                                {
                                    travelTime_Hours = travelTime;
                                }
                            }
                            if (imp is Planter)
                            {
                                PlanterSettings settings = (PlanterSettings)op.ImplementSettings[imp];
                                // Corner backing time: with 4 corners, 2 headland passes and 30
                                // seconds per corner, (4 / 2 * 2 + 4) * 30 = 240 seconds, about
                                // 0.067 hours.
                                turnAroundTime_Hours += ((field.NumberOfCorners / 2) * settings.NumberHeadlandPasses +
                                    field.NumberOfCorners) * settings.TimeToBackIntoCornersSeconds / SECONDS_PER_HOUR;
                            }
                            else if (imp is Combine)
                            {
                                CombineSettings settings = (CombineSettings)op.ImplementSettings[imp];
                                turnAroundTime_Hours += ((field.NumberOfCorners / 2) * settings.NumberHeadlandPasses +
                                    field.NumberOfCorners) * settings.TimeToBackIntoCornersSeconds / SECONDS_PER_HOUR;
                            }
                            // turnAroundTime_Hours here accumulates the pair's whole planned field
                            // time of corners, line driving and turns; it is reset after use and
                            // later reused as the simulation clock.
                            turnAroundTime_Hours += CalculateTimeForFieldLines(field, op, imp);
                            if (imp is Tillage)
                            {
                                TillageSettings settings = (TillageSettings)op.ImplementSettings[imp];
                                turnAroundTime_Hours += (field.NumberOfCorners) * settings.TimeToBackIntoCornersSeconds / SECONDS_PER_HOUR;
                            }
                            turnAroundTime_Hours *= 1 + percentIncreaseFromOperatorEfficiency;
                            // The field time fixes the pair's work rate and break cycle, which the
                            // event queue built below reads.
                            SetupBreakSchedule(OperatorImplementPairs[j], field, turnAroundTime_Hours, percentIncreaseFromOperatorEfficiency);
                            turnAroundTime_Hours = 0;
                        }
                    }
                    // Only fields after the first add travel, matching the travel computed only
                    // when i > 0.
                    if (field != Fields[0])
                    {
                        TimeToCompleteHours += travelTime_Hours;
                        stringBuilder.Append(FormatRow("Arrival Time:", GetElapsedTimeFormatted(startTime, TimeToCompleteHours, workDayHours),
                            " · Travel Time: " + FormatTimeInHoursAsString(travelTime_Hours)));
                    }
                    // Use a priority queue to manage events (breaks starting and ending)
                    PriorityQueue<BreakEvent, double> eventQueue = new PriorityQueue<BreakEvent, double>();
                    // Every pair starts active, including any skipped in planning; pairs leave
                    // this set while on a break.
                    HashSet<OperatorImplementPair> activeWorkers = new HashSet<OperatorImplementPair>(OperatorImplementPairs);
                    for (int j = 0; j < OperatorImplementPairs.Count; j++)
                    {
                        // Break hours were set relative to the clock before travel, so they shift
                        // by the travel time; MaxValue marks a pair with no break and is left as
                        // is.
                        if (OperatorImplementPairs[j].NextBreakStartHour != double.MaxValue)
                        {
                            OperatorImplementPairs[j].NextBreakStartHour += travelTime_Hours;
                        }
                        // Pairs without breaks still get a start event at MaxValue; it sits at the
                        // back of the queue, and with a positive work rate the gap to it covers
                        // the field before it fires.
                        eventQueue.Enqueue(new BreakEvent(OperatorImplementPairs[j].NextBreakStartHour, OperatorImplementPairs[j], true), OperatorImplementPairs[j].NextBreakStartHour);
                    }

                    double acresCompleted = 0;
                    // turnAroundTime_Hours now serves as the simulation clock, starting at the
                    // field's arrival time; initialTimeHour keeps that start to report the field's
                    // own duration.
                    turnAroundTime_Hours = TimeToCompleteHours;
                    double initialTimeHour = turnAroundTime_Hours;
                    while (acresCompleted < field.Acres)
                    {
                        double nextEventTimeHours = eventQueue.Count > 0 ? eventQueue.Peek().TimeHour : double.MaxValue;
                        double totalWorkRateForAllocatedWorkers_AcresPerHour = activeWorkers.Sum(w => w.WorkRateAcresPerHour);
                        // With no pair at work and no event to come, the field is never finished.
                        if (totalWorkRateForAllocatedWorkers_AcresPerHour == 0 && nextEventTimeHours == double.MaxValue)
                            throw new InvalidOperationException("No operator-implement pair can work the field.");
                        // Each step works all active pairs until the next break event, e.g. 20
                        // acres per hour for 3 hours gives 60 acres.
                        double timeToNextEvent_Hours = nextEventTimeHours - turnAroundTime_Hours;
                        double workableAcresFromThisEvent = totalWorkRateForAllocatedWorkers_AcresPerHour * timeToNextEvent_Hours;
                        // Trace: 100 acres, one pair at 20 acres per hour, a first break at hour 3
                        // lasting 0.5 with an interval of 3.5. Work reaches 60 acres at hour 3,
                        // the pair rests until 3.5, and its next break moves to 6.5. The remaining
                        // 40 acres then finish at 3.5 + 2 = hour 5.5.
                        if (acresCompleted + workableAcresFromThisEvent >= field.Acres)
                        {
                            double acresRemaining = field.Acres - acresCompleted;
                            // Remaining acres are split among the active pairs by each pair's
                            // share of the combined rate, so all of them finish together.
                            double timeToFinishField_Hours = acresRemaining / totalWorkRateForAllocatedWorkers_AcresPerHour;
                            // Determine if each worker is bottlenecking this portion of the field.
                            foreach (OperatorImplementPair worker in activeWorkers)
                            {
                                double workersContributionToTimeNeeded = worker.WorkRateAcresPerHour / totalWorkRateForAllocatedWorkers_AcresPerHour;
                                worker.AddAcres(workersContributionToTimeNeeded * acresRemaining);
                                if (worker.Implement is Combine combine)
                                {
                                    // The operator must wait until each harvester is empty to dump, so there will be idle work.
                                    CombineSettings setting = (CombineSettings)worker.Operator.ImplementSettings[worker.Implement];
                                    // Bushels from the last part of the field that do not fill a
                                    // whole tank: 40 acres at 200 bushels per acre is 8000, and
                                    // with a 300 bushel tank 8000 % 300 = 200 bushels remain to
                                    // dump.
                                    double bushelsOverTank = acresRemaining * setting.ExpectedYieldAverageOfFields % combine.TankCapacityBushels;
                                    // Drive time is converted from seconds to minutes and added to
                                    // unload minutes; the sum becomes hours on the next line.
                                    double hourSpentDumping = setting.TimeToDriveToTruckSeconds / SECONDS_PER_MINUTE + bushelsOverTank / combine.DumpRateBushelsPerMinute;
                                    hourSpentDumping /= MINUTES_PER_HOUR;
                                    double percentIncreaseFromOperatorEfficiencyForDumping = (1 - worker.Operator.ImplementSettings[worker.Implement].EfficiencyFactor) / worker.Operator.ImplementSettings[worker.Implement].EfficiencyFactor;
                                    hourSpentDumping = hourSpentDumping * (1 + percentIncreaseFromOperatorEfficiencyForDumping);
                                    // Each combine in the active set adds its own dump time to the
                                    // field finish.
                                    timeToFinishField_Hours += hourSpentDumping;
                                    totalTimeSpentDumping_Hours += hourSpentDumping;
                                }
                            }
                            acresCompleted = field.Acres;
                            turnAroundTime_Hours += timeToFinishField_Hours;
                            break;
                        }
                        else
                        {
                            foreach (OperatorImplementPair worker in activeWorkers)
                            {
                                double workersContributionToTimeNeeded = worker.WorkRateAcresPerHour / totalWorkRateForAllocatedWorkers_AcresPerHour;
                                worker.AddAcres(workersContributionToTimeNeeded * workableAcresFromThisEvent);
                            }
                        }
                        // Reached only when the field is not finished in this step.
                        acresCompleted += workableAcresFromThisEvent;
                        turnAroundTime_Hours = nextEventTimeHours; // Move to next event

                        // Process events at the same time
                        while (eventQueue.Count > 0 && Math.Abs(eventQueue.Peek().TimeHour - turnAroundTime_Hours) < 0.00000001)
                        {
                            // Events within 1e-8 hours of the clock count as simultaneous, so
                            // events landing on the same hour through different arithmetic are
                            // handled together.
                            BreakEvent currentEvent = eventQueue.Dequeue();
                            if (currentEvent.IsStart)
                            {
                                // Break starts
                                if (currentEvent.Worker.Implement is Sprayer || currentEvent.Worker.Implement is Planter)
                                {
                                    // With one pair the row says Refill; with several it names the
                                    // operator, and SetLabelWidth sized the labels for that.
                                    string refillString = OperatorImplementPairs.Count == 1 ? $"{REFILL_STRING}: " : $"{REFILL_STRING} ({currentEvent.Worker.Operator.Name}): ";
                                    earlyOperatorOutput.Append(FormatRow(refillString, GetElapsedTimeFormatted(startTime, turnAroundTime_Hours, workDayHours), ""));
                                }

                                // A resting pair adds no rate until its end event; its
                                // NextBreakStartHour still holds this break's start until
                                // ScheduleNextBreak runs.
                                activeWorkers.Remove(currentEvent.Worker);
                                double breakEndTimeHours = turnAroundTime_Hours + currentEvent.Worker.BreakDurationHour;
                                // Only combine breaks that stop to dump add to dumping time;
                                // refill breaks do not.
                                if (currentEvent.Worker.Implement is Combine && ((CombineSettings)currentEvent.Worker.Operator.ImplementSettings[currentEvent.Worker.Implement]).StopToDump)
                                {
                                    totalTimeSpentDumping_Hours += currentEvent.Worker.BreakDurationHour;
                                }
                                eventQueue.Enqueue(new BreakEvent(breakEndTimeHours, currentEvent.Worker, false), breakEndTimeHours);
                            }
                            else
                            {
                                // Break ends
                                activeWorkers.Add(currentEvent.Worker);
                                // The interval includes the break duration, so adding it to the
                                // last start gives the next start, e.g. start 3 plus interval 3.5
                                // gives 6.5.
                                currentEvent.Worker.ScheduleNextBreak();
                                eventQueue.Enqueue(new BreakEvent(currentEvent.Worker.NextBreakStartHour, currentEvent.Worker, true), currentEvent.Worker.NextBreakStartHour);
                            }
                        }
                    }

                    if (field != Fields[Fields.Count - 1])  // Check if not the last field so that the time is calculated properly using the longest break.
                    {
                        // Pairs still on a break when the field ends hold up the move to the next
                        // field until the longest remaining break finishes, e.g. a break from 5.2
                        // lasting 0.5 with the clock at 5.5 adds 0.2 hours.
                        double travelDelayForFieldChangeDueToAlreadyWorkingOnbreak_Hours = 0;
                        for (int j = 0; j < OperatorImplementPairs.Count; j++)
                        {
                            if (!activeWorkers.Contains(OperatorImplementPairs[j]))
                            {
                                double delay = OperatorImplementPairs[j].NextBreakStartHour + OperatorImplementPairs[j].BreakDurationHour - turnAroundTime_Hours;
                                if (delay > travelDelayForFieldChangeDueToAlreadyWorkingOnbreak_Hours)
                                {
                                    travelDelayForFieldChangeDueToAlreadyWorkingOnbreak_Hours = delay;
                                }
                            }
                        }
                        turnAroundTime_Hours += travelDelayForFieldChangeDueToAlreadyWorkingOnbreak_Hours;
                    }
                    // The clock carries over, so the next field's arrival and break times build on
                    // this total.
                    TimeToCompleteHours = turnAroundTime_Hours; // Set the total time taken
                    if (earlyOperatorOutput.Length > 0)
                    {
                        stringBuilder.Append(earlyOperatorOutput.ToString());
                        earlyOperatorOutput.Clear();
                    }
                    // The bracketed duration runs from arrival to completion, so it excludes
                    // travel but includes any end-of-field break wait.
                    stringBuilder.Append(FormatRow("Completion Time:", GetElapsedTimeFormatted(startTime, TimeToCompleteHours, workDayHours),
                    $" ({FormatTimeInHoursAsString(TimeToCompleteHours - initialTimeHour)})\n"));
                    turnAroundTime_Hours = 0;
                }
                SetEndOfEstimateOutputData(stringBuilder, totalAcresWorked, totalGallonsUsed, totalBushelsHarvested, totalTimeSpentDumping_Hours);
            }
            catch (Exception)
            {
                // Any failure, including no pair able to work a field or an empty pair list indexed
                // in the summary, produces empty output.
                stringBuilder = new StringBuilder();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Derives a pair's planned work rate from its field time and sets its first break and
        /// break cycle, with break times measured on the same clock as TimeToCompleteHours at the
        /// field's start. Sprayers and planters refill, combines that stop to dump unload a full
        /// tank, and every other case gets no breaks.
        /// </summary>
        private void SetupBreakSchedule(OperatorImplementPair worker, Field field, double timeForField, double percentIncreaseFromOperatorEfficiency)
        {
            double workRateIncludingOperator_AcresPerHour = 0;
            double nextBreakStartHour = double.MaxValue;
            double breakIntervalHour = double.MaxValue;
            double breakDurationHour = 0;
            // Set up break schedule.
            workRateIncludingOperator_AcresPerHour = field.Acres / timeForField;
            if (worker.Implement is Sprayer sprayer)
            {
                SprayerSettings settings = (SprayerSettings)worker.Operator.ImplementSettings[worker.Implement];
                // work out how many acres can be sprayed before needing to top up the tank
                double acresPerTank = sprayer.TankCapacityGallons / settings.SprayerRateGallonsPerAcre;
                // calculate how many acres are remaining until the tank is refilled
                double acresAfterTank = (sprayer.TankCapacityGallons - ((worker.AcresCompleted % acresPerTank) * settings.SprayerRateGallonsPerAcre)) / settings.SprayerRateGallonsPerAcre;
                nextBreakStartHour = TimeToCompleteHours + acresAfterTank / workRateIncludingOperator_AcresPerHour;
                breakDurationHour = settings.FillUpTimeMinutes / MINUTES_PER_HOUR;
                breakDurationHour = breakDurationHour * (1 + percentIncreaseFromOperatorEfficiency);
                // The interval spans one full tank of work plus the refill, since
                // ScheduleNextBreak adds it to the previous break start.
                breakIntervalHour = acresPerTank / workRateIncludingOperator_AcresPerHour + breakDurationHour;
            }
            else if (worker.Implement is Planter)
            {
                PlanterSettings settings = (PlanterSettings)worker.Operator.ImplementSettings[worker.Implement];
                // work out how many acres can be covered before needing to top up the planter
                // calculate how many acres are remaining until the planter is refilled
                double acresRemaining = settings.AcresPerFill - (worker.AcresCompleted % settings.AcresPerFill);
                nextBreakStartHour = TimeToCompleteHours + acresRemaining / workRateIncludingOperator_AcresPerHour;
                breakDurationHour = settings.FillUpTimeMinutes / MINUTES_PER_HOUR;
                breakDurationHour = breakDurationHour * (1 + percentIncreaseFromOperatorEfficiency);
                breakIntervalHour = settings.AcresPerFill / workRateIncludingOperator_AcresPerHour + breakDurationHour;
            }
            else if (worker.Implement is Combine combine)
            {
                CombineSettings settings = (CombineSettings)worker.Operator.ImplementSettings[worker.Implement];
                // Combine breaks ignore acres already done, so each field starts with an empty
                // tank; e.g. a 300 bushel tank at 200 bushels per acre fills after 1.5 acres.
                double expectedYield = settings.ExpectedYieldAverageOfFields;
                // Check if stopping to dump
                if (settings.StopToDump)
                {
                    // Calculate acres until the harvester's grain tank is full
                    double acresUntilFull = combine.TankCapacityBushels / expectedYield;

                    // Calculate time until the tank is full
                    nextBreakStartHour = TimeToCompleteHours + acresUntilFull / workRateIncludingOperator_AcresPerHour;

                    // Break duration is the time taken to dump the grain
                    breakDurationHour = (settings.TimeToDriveToTruckSeconds / SECONDS_PER_MINUTE +
                        (double)combine.TankCapacityBushels / combine.DumpRateBushelsPerMinute) / MINUTES_PER_HOUR;
                    // Unload time covers the drive plus a full tank at the dump rate, converted to
                    // hours and scaled by the efficiency penalty.
                    breakDurationHour = breakDurationHour * (1 + percentIncreaseFromOperatorEfficiency);
                    breakIntervalHour = acresUntilFull / workRateIncludingOperator_AcresPerHour + breakDurationHour;
                }
                else
                {
                    // If not stopping to dump, treat it as no breaks
                    nextBreakStartHour = double.MaxValue; // No need for breaks
                    breakIntervalHour = double.MaxValue;
                    breakDurationHour = 0;
                }
            }

            // Tillage and any other implement reach here with the defaults: no break and zero
            // duration.
            worker.SetBreakInformation(workRateIncludingOperator_AcresPerHour, nextBreakStartHour, breakIntervalHour, breakDurationHour);
        }

        /// <summary>
        /// Appends the summary; TimeToCompleteHours must already hold the final total, since the
        /// average rate divides by it.
        /// </summary>
        private void SetEndOfEstimateOutputData(StringBuilder stringBuilder, double totalAcresWorked, double totalGallonsUsed, double totalBushelsHarvested, double totalTimeSpentDumping)
        {
            stringBuilder.Append("\nAcres Worked: " + totalAcresWorked.ToString("F1"));
            stringBuilder.Append("\nAverage Work Rate: " + (totalAcresWorked / TimeToCompleteHours).ToString("F1") + " acres per hour");
            if (OperatorImplementPairs.Count == 1)
            {
                stringBuilder.Append("\nTarget Speed: " + OperatorImplementPairs[0].Operator.ImplementSettings[OperatorImplementPairs[0].Implement].TargetSpeed.ToString() + " mph");
            }
            foreach (OperatorImplementPair worker in OperatorImplementPairs)
            {
                if (worker.Implement is Sprayer)
                {
                    SprayerSettings setting = (SprayerSettings)worker.Operator.ImplementSettings[worker.Implement];
                    totalGallonsUsed += worker.AcresCompleted * setting.SprayerRateGallonsPerAcre;
                }
                else if (worker.Implement is Combine)
                {
                    CombineSettings setting = (CombineSettings)worker.Operator.ImplementSettings[worker.Implement];
                    totalBushelsHarvested += worker.AcresCompleted * setting.ExpectedYieldAverageOfFields;
                }
            }
            // Only the first pair decides which total prints, so a mixed list reports the first
            // pair's kind.
            if (OperatorImplementPairs[0].Implement is Sprayer)
            {
                stringBuilder.Append("\nGallons Used: " + Math.Round(totalGallonsUsed).ToString("N0"));
            }
            else if (OperatorImplementPairs[0].Implement is Combine)
            {
                stringBuilder.Append("\nBushels Harvested: " + Math.Round(totalBushelsHarvested).ToString("N0"));
                // Dumping time prints only for a single combine pair that stops to dump.
                if (((CombineSettings)OperatorImplementPairs[0].Operator.ImplementSettings[OperatorImplementPairs[0].Implement]).StopToDump && OperatorImplementPairs.Count == 1)
                {
                    stringBuilder.Append("\nTime Spent Dumping: " + FormatTimeInHoursAsString(totalTimeSpentDumping));
                }
            }
        }

        /// <summary>
        /// Sums line driving time at target speed plus a turnaround per line, in hours. A line
        /// skips its turnaround when it starts on a headland and lies within one implement width of
        /// the previous headland line at an angle below the implement's minimum turn angle,
        /// continuing that pass. Only headland lines update prevLine.
        /// </summary>
        private double CalculateTimeForFieldLines(Field field, Operator op, Implement imp)
        {
            double timeToCompleteHours = 0;
            FieldLine? prevLine = null;

            foreach (FieldLine line in FieldLines[field])
            {
                double lineDistance = CoordinateGeometryHandler.CalculateDistanceBetweenCoordinatesInMiles(line);
                bool needsTurnAroundTime = true;
                if (line.StartingPoint.IsHeadlandCoordinate)
                {
                    if (prevLine != null &&
                        CoordinateGeometryHandler.ShortestDistanceBetweenSegments(prevLine, line) <= imp.Width &&
                        CoordinateGeometryHandler.CalculateAngleBetweenLines(prevLine, line) < imp.MinimumTurnAngle)
                    {
                        needsTurnAroundTime = false;
                    }
                    prevLine = line;
                }
                if (needsTurnAroundTime)
                    timeToCompleteHours += op.ImplementSettings[imp].TurnAroundTimeSeconds / SECONDS_PER_HOUR;
                // Line length in miles over target speed gives hours, e.g. 0.5 miles at 5 mph is
                // 0.1 hours.
                timeToCompleteHours += lineDistance / op.ImplementSettings[imp].TargetSpeed;
            }

            return timeToCompleteHours;
        } // end of CalculateTimeForFieldLines()

        /// <summary>
        /// Estimates road time from the straight distance between the first boundary points of the
        /// two fields, scaled by 1.25, at road speed, plus the fold and unfold time counted twice.
        /// E.g. 4 miles at 20 mph gives 4 * 1.25 / 20 = 0.25 hours before folding.
        /// </summary>
        private double CalculateTravelTime(Field previousField, Field field, Operator op, Implement imp)
        {
            double timeToCompleteHours = 0;
            double distanceToField = CoordinateGeometryHandler.CalculateDistanceBetweenCoordinatesInMiles(new FieldLine(previousField.FieldBoundary[0], field.FieldBoundary[0]));
            timeToCompleteHours += distanceToField * 1.25 / op.ImplementSettings[imp].RoadSpeed;
            timeToCompleteHours += op.ImplementSettings[imp].FoldUnfoldTimeSeconds * 2 / SECONDS_PER_HOUR;
            return timeToCompleteHours;
        }


        /// <summary>
        /// Resets labelWidth to the completion label's 17 characters, widening it only when several
        /// pairs are listed and the first uses a sprayer or planter. A refill label is 11
        /// characters plus the longest operator name, so only names of 7 or more letters widen it,
        /// e.g. 7 letters gives 18.
        /// </summary>
        private void SetLabelWidth()
        {
            labelWidth = COMPLETION_TIME_STRING.Length;
            string longestName = "";
            if (OperatorImplementPairs.Count > 1)
            {
                if (OperatorImplementPairs[0].Implement is Sprayer || OperatorImplementPairs[0].Implement is Planter)
                {
                    for (int i = 0; i < OperatorImplementPairs.Count; i++)
                    {
                        Operator op = OperatorImplementPairs[i].Operator;
                        if (op.Name.Length > longestName.Length)
                        {
                            longestName = op.Name;
                        }
                    }
                    longestName = $"{REFILL_STRING} ({longestName}): ";
                    if (longestName.Length > labelWidth)
                    {
                        labelWidth = longestName.Length;
                    }
                }
            }
        }

        private string FormatRow(string label, string value, string note = "")
        {
            // Rows are a 4-space indent, the label padded to labelWidth, the value padded to 8
            // characters and then the note; PadRight never truncates, so longer values push the
            // note right.
            return $"\n{"".PadRight(INDENT_WIDTH)}{label.PadRight(labelWidth)}{value.PadRight(VALUE_WIDTH)}{note}";
        }

        /// <summary>
        /// Rounds to whole minutes first, so 1.5 hours gives "1 hour, 30 minutes", 2 hours gives "2
        /// hours" and anything under 30 seconds gives "0 minutes".
        /// </summary>
        private string FormatTimeInHoursAsString(double timeInHours)
        {
            // Convert hours to minutes
            int totalMinutes = (int)Math.Round(timeInHours * MINUTES_PER_HOUR);

            // Calculate hours and remaining minutes
            int hours = totalMinutes / MINUTES_PER_HOUR;
            int minutes = totalMinutes % MINUTES_PER_HOUR;

            // Format the string
            string formattedString = "";

            if (hours > 0)
                formattedString += $"{hours} hour{(hours != 1 ? "s" : "")}";

            if (minutes > 0 || hours == 0) // Add minutes if hours are zero or remaining minutes
            {
                if (formattedString.Length > 0)
                    formattedString += ", ";

                formattedString += $"{minutes} minute{(minutes != 1 ? "s" : "")}";
            }

            return formattedString;
        }

        /// <summary>
        /// Maps working hours onto calendar time: each full workday of elapsed time adds one
        /// calendar day and the remainder is added as clock time from startTime. E.g. a 10-hour
        /// workday with 23.5 elapsed hours is 1410 minutes, or 2 days and 210 minutes, so 8:00 AM
        /// becomes 11:30 AM two days later. A workDayHours under one minute gives zero workday
        /// minutes and the division throws.
        /// </summary>
        public static string GetElapsedTimeFormatted(DateTime startTime, double elapsedHours, double workDayHours)
        {
            // Convert elapsed hours to total minutes
            int totalMinutes = (int)Math.Round(elapsedHours * MINUTES_PER_HOUR);

            // Work day duration in minutes
            int workDayMinutes = (int)(workDayHours * MINUTES_PER_HOUR);

            // Calculate the number of days and remaining minutes
            int daysToAdd = totalMinutes / workDayMinutes;
            int minutesToAdd = totalMinutes % workDayMinutes;

            // Calculate the final DateTime, accounting for the workday
            DateTime finalTime = startTime.AddDays(daysToAdd);
            finalTime = finalTime.AddMinutes(minutesToAdd); // Add remaining minutes

            // Format the final time to a legible string
            return finalTime.ToString("MMM dd, h:mm tt");
        }
    }
}
