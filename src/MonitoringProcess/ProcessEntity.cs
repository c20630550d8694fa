using System;

namespace MonitoringProcess
{
    /// <summary>
    /// A change to the monitoring entries. EndTime is written onto the open alert entries that
    /// ProcessDML.executeUpdateNonQuery closes.
    /// </summary>
    public class ProcessEntity
    {
        public string EndTime;
    }
}
