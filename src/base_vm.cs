/*
 * View-model base implementing INotifyPropertyChanged. Message, Progress and IsSaveLog raise
 * PropertyChanged with their own names on every set, even when the value is unchanged. log_msg
 * writes to the instance's Log_Handler and, when asked, also shows the text through Message.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace FenneTro
{
    //base view model
    public class base_vm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given; the
        /// setters here pass their names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // With no subscribers the event is null, so raising it unguarded would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool IsSaveLog
        {
            get { return is_save_log; }
            set
            {
                is_save_log = value;
                OnPropertyChanged("IsSaveLog");
            }
        }
        public string Message
        {
            get { return msg; }
            set
            {
                msg = value;
                OnPropertyChanged("Message");
            }
        }
        public int Progress {
            get { return progress; }
            set
            {
                progress= value;
                OnPropertyChanged("Progress");
            }
        }
       
        private string msg;
        private int progress;
        private bool is_save_log;

        /// <summary>
        /// Each view model creates its own Log_Handler.
        /// </summary>
        public Log_Handler logger = new Log_Handler();

        public void log_msg(string new_msg, bool show_msg=false)
        {
            logger.log_msg(new_msg);
            if (show_msg)
            {
                // Setting Message raises its change notification, so a bound view displays the
                // text.
                Message = new_msg;
            }
        }
    }
}
