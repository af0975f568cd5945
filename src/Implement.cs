/*
 * Base for field machines: a Name with change notification, a working Width, and a
 * MinimumTurnAngle that subclasses reset in their constructors.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Field_Time {
    internal class Implement : INotifyPropertyChanged {
        /// <summary>
        /// Read from the static default when the object is constructed.
        /// </summary>
        private string _name = DEFAULT_IMPLEMENT_NAME;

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
        public double Width { get; set; } = 0;
        public uint MinimumTurnAngle { get; set; } = 30;

        // Constructors
        public Implement() { }

        // Events
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Only Name is forwarded; any other name passed here, even from an override calling base,
        /// raises nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            if (propertyName == nameof(Name)) {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Constants
        public static string DEFAULT_IMPLEMENT_NAME = "New Implement";
    }
}
