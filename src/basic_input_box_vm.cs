/*
 * Holds the dialog's single string, which starts at the given default and raises change
 * notifications so bindings refresh.
 */
namespace FenneTro {
    public class basic_input_box_vm : base_vm {

        public basic_input_box_vm(string default_value) {

            Saved_Value = default_value;
        }


        public string Saved_Value {
            get => _saved_value;
            set {
                _saved_value = value;
                OnPropertyChanged(nameof(Saved_Value));
            }
        }
        string _saved_value;
    }
}
