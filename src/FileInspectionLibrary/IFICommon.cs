using System;
using System.Data.Odbc;
using System.IO;

namespace FileInspectionLibrary
{
    /// <summary>
    /// The clean-up steps of the day-wise transaction check. Each returns "" when done, or
    /// "message.detail" when it failed, and leaves the connection it is given closed.
    /// </summary>
    public class IFICommon
    {
        /// <summary>
        /// Deletes one day's rows of a distributor from the transaction table of the file type
        /// (IN Sales, DN Purchases, OT OtherTransaction) and from its competition table. The date
        /// is yyyy-MM-dd.
        /// </summary>
        public string DelTransOfDistributor(string distributorId, string fileType, string date, OdbcConnection conn, string sqlConString)
        {
            string table;
            switch (fileType.ToUpper())
            {
                case "IN":
                    table = "Sales";
                    break;
                case "DN":
                    table = "Purchases";
                    break;
                case "OT":
                    table = "OtherTransaction";
                    break;
                default:
                    return "";
            }
            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                foreach (string name in new string[] { table, "Competition" + table })
                {
                    OdbcCommand cmd = new OdbcCommand("DELETE FROM " + name + " WHERE DistributorId = ? AND VoucherDate = ?", conn);
                    cmd.Parameters.AddWithValue("@DistributorId", distributorId);
                    cmd.Parameters.AddWithValue("@VoucherDate", date);
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                }
                return "";
            }
            catch (Exception ex)
            {
                return "Error while deleting records from " + table + " table." + ex.Message;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Deletes the SPLITFILEINFO row of the distributor, type, date and hash; with an empty hash,
        /// every row of that distributor, type and date.
        /// </summary>
        public string DelFromSplitFileInfo(string distributorId, string fileType, string date, string hashCode, OdbcConnection conn, string conString)
        {
            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                string query = "DELETE FROM SPLITFILEINFO WHERE DISTRIBUTOR = ? AND FILETYPE = ? AND DATE = ?";
                if (!string.IsNullOrEmpty(hashCode))
                    query += " AND HASHCODE = ?";
                OdbcCommand cmd = new OdbcCommand(query, conn);
                cmd.Parameters.AddWithValue("@DISTRIBUTOR", distributorId);
                cmd.Parameters.AddWithValue("@FILETYPE", fileType);
                cmd.Parameters.AddWithValue("@DATE", date);
                if (!string.IsNullOrEmpty(hashCode))
                    cmd.Parameters.AddWithValue("@HASHCODE", hashCode);
                cmd.ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return "Error while deleting record from SPLITFILEINFO table." + ex.Message;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Deletes the day file &lt;type&gt;_&lt;distributor&gt;_&lt;yyyyMMdd&gt;_&lt;hash&gt;.* from the
        /// folder; with an empty hash, every file of that type, distributor and day. No matching
        /// file is not an error.
        /// </summary>
        public string DelFileFromFolder(string distributorId, string fileType, string fileDate, string hashCode, string folderPath)
        {
            try
            {
                string pattern = fileType + "_" + distributorId + "_" + fileDate + "_" + (string.IsNullOrEmpty(hashCode) ? "*" : hashCode + ".*");
                foreach (string file in Directory.GetFiles(folderPath, pattern))
                {
                    File.Delete(file);
                }
                return "";
            }
            catch (Exception ex)
            {
                return "Error while deleting file from folder." + ex.Message;
            }
        }

        /// <summary>
        /// Copies fileName from the receive-final folder into the backup folder, replacing a file of
        /// the same name.
        /// </summary>
        public string CopyFileFromFolder(string distributorId, string fileType, string fileDate, string hashCode, string backupFolderPath, string receiveFinalPath, string fileName)
        {
            try
            {
                File.Copy(Path.Combine(receiveFinalPath, fileName), Path.Combine(backupFolderPath, fileName), true);
                return "";
            }
            catch (Exception ex)
            {
                return "Error while copying file to backup folder." + ex.Message;
            }
        }
    }
}
