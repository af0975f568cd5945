/*
 * An operator holds a name and a table of per-implement settings; setting Name raises
 * PropertyChanged only when the value really changes. New operators start with
 * DEFAULT_OPERATOR_NAME, which is a writable static field, so changing it alters the name given to
 * operators created afterwards.
 */
using System.ComponentModel;

namespace Field_Time {
    /// <summary>
    /// A person who works implements, with that person's settings for each implement.
    /// </summary>
    internal class Operator : INotifyPropertyChanged {
        private string _name = DEFAULT_OPERATOR_NAME;

        // Properties
        public string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public Dictionary<Implement, ImplementSettings> ImplementSettings { get; set; } = new Dictionary<Implement, ImplementSettings>();

        // Constructors
        public Operator() { }

        // Events
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Constants
        public static string DEFAULT_OPERATOR_NAME = "Default";
    }
}
