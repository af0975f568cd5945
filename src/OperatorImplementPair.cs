/*
 * Holds the per-pair state that the completion-time simulation changes: a work rate, a break cycle
 * and a running acre total, plus a timed break event ordered by its hour. SetBreakInformation sets
 * the first break start, and each ScheduleNextBreak call then adds one interval to it. The
 * interval includes the break duration, so each call moves from one break start to the next.
 */
namespace Field_Time
{
    internal class OperatorImplementPair
    {
        public Operator Operator { get; set; }
        public Implement Implement { get; set; }
        public double WorkRateAcresPerHour { get; set; }
        public double BreakIntervalHour { get; set; }
        public double BreakDurationHour { get; set; }
        /// <summary>
        /// MaxValue means no break is scheduled; callers test for this exact value before shifting
        /// the time.
        /// </summary>
        public double NextBreakStartHour { get; set; } = double.MaxValue;
        /// <summary>
        /// Only AddAcres grows this total, and no member of this class lowers it.
        /// </summary>
        public double AcresCompleted { get; private set; }

        public OperatorImplementPair(Operator op, Implement imp)
        {
            Operator = op;
            Implement = imp;
        }

        public void SetBreakInformation(double workRateAcresPerHour, double breakStartHour, double breakIntervalHour, double breakDurationHour)
        {
            this.WorkRateAcresPerHour = workRateAcresPerHour;
            this.BreakIntervalHour = breakIntervalHour;
            this.BreakDurationHour = breakDurationHour;
            NextBreakStartHour = breakStartHour;
        }

        public void AddAcres(double acres)
        {
            AcresCompleted += acres;
        }

        public void ScheduleNextBreak()
        {
            NextBreakStartHour += BreakIntervalHour;
        }
    }

    internal class BreakEvent : IComparable<BreakEvent>
    {
        public double TimeHour;             // The time when the event occurs
        public OperatorImplementPair Worker;  // The work unit associated with the event
        public bool IsStart;                // True if this is the start of a break, false if it's the end

        public BreakEvent(double timeHour, OperatorImplementPair worker, bool isStart)
        {
            TimeHour = timeHour;
            Worker = worker;
            IsStart = isStart;
        }

        /// <summary>
        /// Orders events by hour alone, so events at the same hour compare as equal.
        /// </summary>
        public int CompareTo(BreakEvent other)
        {
            return TimeHour.CompareTo(other.TimeHour);
        }
    }
}
