/*
 * Shared services for the engine: a file store under the LogFolder setting for supplier XML and
 * per-trace event logs, a Npgsql helper that runs parameterised SQL into a DataSet, XmlSerializer
 * helpers, a wrapper over the HttpRuntime cache, Base64 text encoding and a DataSet cleaner. Every
 * Audit file member resolves its path through PathOf, so a key may carry subfolders. Add appends
 * under one static lock. CopyLogsByTraceId later copies every file named with a trace into its
 * booking's folder. InsertBookingDetail writes its row through Dal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml.Linq;
using System.Xml.Serialization;
using Npgsql;

namespace Core
{
    /// <summary>
    /// A file store for supplier requests, responses and event logs, under the LogFolder appSetting.
    /// </summary>
    public static class Audit
    {
        /// <summary>
        /// Shared by every Add call in the AppDomain, so two threads appending to the same trace
        /// log never write the file at once; it does not reach other processes.
        /// </summary>
        private static readonly object LogLock = new object();

        private static string Folder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["LogFolder"];
                // Under the application's folder, which a worker thread with no request finds too.
                return folder.StartsWith("~") ? Path.Combine(HttpRuntime.AppDomainAppPath, folder.Substring(2)) : folder;
            }
        }

        private static string PathOf(string key, string type)
        {
            // A null or empty type falls back to xml. Example: key "Paximum/Log_T1" with type
            // "txt" gives <Folder>/Paximum/Log_T1.txt, so a '/' in a key makes a subfolder.
            return Path.Combine(Folder, key + "." + (string.IsNullOrEmpty(type) ? "xml" : type));
        }

        public static void SaveXml(string key, string text, string type)
        {
            string path = PathOf(key, type);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static bool IsExist(string key, string type)
        {
            return File.Exists(PathOf(key, type));
        }

        public static string FetchHotelXml(string key, string type)
        {
            string path = PathOf(key, type);
            // A missing file gives an empty string, not an exception, so "" means not found to the
            // caller.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Appends one event to the trace's log of the supplier.
        /// </summary>
        public static void Add(string traceId, string eventType, string message, string detail, string supplier, bool success, string request, string response, int supplierCount, int parseCount)
        {
            StringBuilder line = new StringBuilder();
            // First line, tab-separated: local time in ISO 8601, event, Success or Fail, message,
            // then the counts. Example: 12 and 10 give "12/10"; HotelBookingLog passes 0 and 0, so
            // its lines end "0/0".
            line.AppendLine(string.Join("\t", DateTime.Now.ToString("o"), eventType, success ? "Success" : "Fail", message, supplierCount + "/" + parseCount));
            foreach (string text in new[] { detail, request, response })
                if (!string.IsNullOrEmpty(text))
                    line.AppendLine(text);
            // One log per supplier and trace, which CopyLogsByTraceId later finds by the trace id
            // in its name.
            string path = PathOf(supplier + "/Log_" + traceId, "txt");
            lock (LogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line.ToString());
            }
        }

        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string supplier, bool success)
        {
            Add(traceId, eventType, message, detail, supplier, success, "", "", 0, 0);
        }

        public static void InsertBookingDetail(string fileBookingId, string traceId, string supplier, string userName, string status, string supplierRQ, string supplierRS, string bookRQ, string bookRS, string source)
        {
            // The statement returns no rows, so the DataSet is discarded; null arguments reach the
            // table as NULL through Dal.
            Dal.GetDatByDataSet(Dal.CommandType.Text, "Insert Into HotelBookingDetail (FileBookingId,TraceId,Supplier,UserName,Status,SupplierRQ,SupplierRS,BookRQ,BookRS,Source)" +
                " Values (@FileBookingId,@TraceId,@Supplier,@UserName,@Status,@SupplierRQ,@SupplierRS,@BookRQ,@BookRS,@Source)", new Dictionary<string, object>
                {
                    { "FileBookingId", fileBookingId }, { "TraceId", traceId }, { "Supplier", supplier }, { "UserName", userName }, { "Status", status },
                    { "SupplierRQ", supplierRQ }, { "SupplierRS", supplierRS }, { "BookRQ", bookRQ }, { "BookRS", bookRS }, { "Source", source }
                });
        }

        /// <summary>
        /// Copies every file of the trace into Bookings/&lt;booking id&gt;/, keeping its place in the store.
        /// </summary>
        public static void CopyLogsByTraceId(string traceId, string fileBookingId, string supplier)
        {
            string bookings = Path.Combine(Folder, "Bookings");
            foreach (string file in Directory.GetFiles(Folder, "*" + traceId + "*", SearchOption.AllDirectories))
            {
                // Copies already made also hold the trace id in their names; without this skip, a
                // second call would copy them into Bookings/<id>/Bookings/...
                if (file.StartsWith(bookings))
                    continue;
                // Keeps the path relative to the store. Example: <Folder>/Paximum/Log_T1.txt for
                // booking B9 goes to <Folder>/Bookings/B9/Paximum/Log_T1.txt.
                string target = Path.Combine(bookings, fileBookingId, file.Substring(Folder.Length).TrimStart('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        public static string SerializeError(string message, string traceId)
        {
            return new XElement("Error", new XElement("Message", message), new XElement("TraceId", traceId)).ToString();
        }
    }

    public static class Common
    {
        public static string Serialize<T>(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    /// <summary>
    /// The database, on the "BackEnd" connection string.
    /// </summary>
    public static class Dal
    {
        public enum CommandType { Text }

        public static DataSet GetDatByDataSet(CommandType type, string sql, Dictionary<string, object> parameters)
        {
            DataSet result = new DataSet();
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["BackEnd"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                // Each key becomes a named parameter matched to @Key in the SQL; null values are
                // sent as DBNull, so they arrive as NULL.
                if (parameters != null)
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                // Fill opens and closes the connection itself. Each result set becomes one table,
                // in order: HotelStaticData's two selects give tables 0 and 1, an insert gives
                // none.
                new NpgsqlDataAdapter(command).Fill(result);
            }
            return result;
        }
    }

    /// <summary>
    /// In-memory cache whose entries expire.
    /// </summary>
    public class WCFCache
    {
        public static readonly WCFCache Current = new WCFCache();

        public object this[object key]
        {
            // Keys are compared by ToString(), so 5 and "5" are one entry; a missing or expired
            // entry gives null.
            get { return HttpRuntime.Cache[key.ToString()]; }
        }

        public void Insert(object key, object value, TimeSpan duration, bool sliding)
        {
            // Sliding keeps the entry while each read comes within duration of the last; absolute
            // ends it duration after this call. An existing entry under the key is replaced.
            HttpRuntime.Cache.Insert(key.ToString(), value, null, sliding ? Cache.NoAbsoluteExpiration : DateTime.UtcNow.Add(duration), sliding ? duration : Cache.NoSlidingExpiration);
        }
    }

    /// <summary>
    /// Reversible text encoding for one part of a '|'-joined room code; the output holds no '|'.
    /// </summary>
    public static class EncryptDecryptData
    {
        public static string Encode(string text)
        {
            // The Base64 alphabet is letters, digits, '+', '/' and '='. Example: "ab" becomes
            // "YWI=". Decode throws FormatException on text that isn't Base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }

    public static class CheckDataSetNullColumn
    {
        /// <summary>
        /// Writes empty text in place of null text fields, so that every column survives DataSet.WriteXml and ReadXml.
        /// </summary>
        public static DataSet GetDataSetNullColumns(DataSet data)
        {
            // Only string columns change; a null in a numeric or date column stays DBNull. The
            // same DataSet is changed in place and returned.
            foreach (DataTable table in data.Tables)
                foreach (DataRow row in table.Rows)
                    foreach (DataColumn column in table.Columns)
                        if (row[column] == DBNull.Value && column.DataType == typeof(string))
                            row[column] = string.Empty;
            return data;
        }
    }
}
