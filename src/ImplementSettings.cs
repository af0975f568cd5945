namespace Field_Time {
    /// <summary>
    /// One operator's settings for one implement. Every public property is a column of the
    /// preferences grid and is saved with the operator. Once SetImplement has run, Name is the
    /// implement's current name, which LoadOperators matches implements by.
    /// </summary>
    internal class ImplementSettings {
        private Implement implement;
        private string _name = string.Empty;

        // Properties
        public string Name {
            get { return implement != null ? implement.Name : _name; }
            set { _name = value; }
        }
        public double EfficiencyFactor { get; set; } = 0.8;
        public double TurnAroundTimeSeconds { get; set; } = 20;
        public double TargetSpeed { get; set; } = 5;
        public double RoadSpeed { get; set; } = 20;
        public int AngleWorkedRelativeToRow { get; set; } = 0;
        public double FoldUnfoldTimeSeconds { get; set; } = 60;

        // Constructors
        public ImplementSettings() { }

        // Methods
        public void SetImplement(Implement implement) {
            this.implement = implement;
        }
    }
}
