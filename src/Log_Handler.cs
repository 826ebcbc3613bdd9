/*
 * Keeps an in-memory list of messages that can take in another logger's messages and be written to
 * a text file on the desktop.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FenneTro
{
    public class Log_Handler
    {
        private List<string> logs = new List<string>();

        public Log_Handler(IEnumerable<string> msgs)
        {
            foreach (var item in msgs)
            {
                logs.Add(item);
            }
        }

        public Log_Handler()
        {

        }

        /// <summary>
        /// Returns the message unchanged, so a call can be used inline where the text is also
        /// needed.
        /// </summary>
        public string log_msg(string msg)
        {
            logs.Add(msg);
            return msg;
        }
        public void log_msgs(IEnumerable<string> msgs)
        {
            foreach (var item in msgs)
            {
                log_msg(item);
            }
        }

        public void log_msgs(Log_Handler logger)
        {
            // Copies the other logger's messages as they are at this call; later additions to it
            // are not carried over.
            log_msgs(logger.to_array());
        }


        private string[] to_array()
        {
            return logs.ToArray();
        }
        /// <summary>
        /// Writes one line per message to the desktop, replacing any file with the same name; on
        /// failure msg holds the exception text and false is returned.
        /// </summary>
        public bool save_log_to_desktop(string f_name, out string msg)
        {
            // We can try out the best to logging
            // When all process are done, 
            // We dump the logs into the desktop folder for examination.
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string fpath = Path.Combine(desktopPath, f_name);

            try
            {
                System.IO.File.WriteAllLines(fpath, logs);
                msg = "Log file saved to Desktop";
                return true;
            }
            catch (Exception ex)
            {
                msg = $"Saving Log Falied : {ex.Message}";
                return false;
            }
        }
    }
}
