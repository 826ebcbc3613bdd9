/*
 * Base for list entries in a view: it holds a full name and a selection flag that raises change
 * notification, and leaves the display name to subclasses. base_list_item_compare orders entries
 * by full name.
 */
namespace FenneTro
{
    public  abstract class base_list_item : base_vm
    {
        private string full_name;
        private string show_name;
        private bool is_selected;
        public abstract string Show_Name { get; set; }

        public string Full_Name
        {
            get { return full_name; }
            set { full_name = value; }
        }

        public bool Is_Selected
        {
            get { return is_selected; }
            set
            {
                is_selected = value;
                // Only selection changes are announced; setting Full_Name raises no notification.
                OnPropertyChanged("Is_Selected");
            }
        }

        public base_list_item(string _full_name)
        {
            Full_Name = _full_name;
        }

        public base_list_item() : base(){}
    }

    public class base_list_item_compare : System.Collections.Generic.IComparer<base_list_item>
    {
        public int Compare(base_list_item x, base_list_item y)
        {
            // string.Compare is culture-sensitive and sorts a null name before any string.
            return string.Compare(x.Full_Name, y.Full_Name);
        }
    }
}
