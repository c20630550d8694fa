using System;

namespace FileInspectionLibrary
{
    /// <summary>
    /// Writes the day-wise check's messages to Log/ErrorLog_&lt;yyyyMMdd&gt;.txt in the program's
    /// folder, one line each: time, level ("Info", "Caution", "Error"), method, message and the
    /// exception's message when there is one.
    /// </summary>
    public class GenericLogger
    {
        public void GenericError(string message, string level, string method, Exception ex)
        {
            string text = "[" + level + "] " + method + " " + message;
            if (ex != null)
                text = text + " Exception: " + ex.Message;
            TxtToDataTable.AppendToLog("ErrorLog", text);
        }
    }
}
