/*
 * A named collection of fields; BindingList lets bound controls see fields being added or removed.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Field_Time {
    internal class FieldGroup {
        public string GroupName { get; set; }
        public BindingList<Field> Fields { get; set; } = new();
    }
}
