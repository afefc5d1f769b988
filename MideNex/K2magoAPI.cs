using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using MideNex;

namespace K2magoAPI
{
    /// <summary>
    /// Reads the MagoWeb locks from the locks table of a company database.
    /// </summary>
    public class MagoWebLocksTable
    {
        private readonly string m_CallerName;
        private readonly string m_RequestId;
        private readonly K2ServiceLog m_ServiceLog;
        private readonly ILogger m_Logger;

        public MagoWebLocksTable(string CallerName, string RequestId, K2ServiceLog ServiceLog, ILogger Logger)
        {
            m_CallerName = CallerName;
            m_RequestId = RequestId;
            m_ServiceLog = ServiceLog;
            m_Logger = Logger;
        }

        /// <summary>
        /// Appends the locks of one company, read with the company's SQL login.
        /// </summary>
        /// <param name="Locks">The locks found so far.</param>
        /// <param name="Company">The company, with its SQL credentials in clear.</param>
        /// <param name="User">Only the locks of this user, when given.</param>
        /// <param name="Table">Only the locks of this table, when given.</param>
        public void Enum(ref IEnumerable<K2Lock> Locks, K2Company Company, string User, string Table)
        {
            SqlConnection conn = Company.NewSQLConnection(m_ServiceLog, m_Logger);
            if (conn == null) return;

            List<K2Lock> found = new List<K2Lock>();
            try
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SELECT [user],[process],[table],[tbtoken],[address],[date],[key] FROM [TB_Locks] WHERE 1=1" +
                                                (!string.IsNullOrWhiteSpace(User) ? " AND [user]=@User" : "") +
                                                (!string.IsNullOrWhiteSpace(Table) ? " AND [table]=@Table" : "") +
                                                " ORDER BY [date]", conn);
                if (!string.IsNullOrWhiteSpace(User)) cmd.Parameters.AddWithValue("@User", User);
                if (!string.IsNullOrWhiteSpace(Table)) cmd.Parameters.AddWithValue("@Table", Table);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        found.Add(new K2Lock
                        {
                            company = Company.company,
                            user = reader.IsDBNull(0) ? null : reader.GetString(0),
                            process = reader.IsDBNull(1) ? null : reader.GetString(1),
                            table = reader.IsDBNull(2) ? null : reader.GetString(2),
                            tbtoken = reader.IsDBNull(3) ? null : reader.GetString(3),
                            address = reader.IsDBNull(4) ? null : reader.GetString(4),
                            date = reader.IsDBNull(5) ? null : reader.GetDateTime(5),
                            key = reader.IsDBNull(6) ? null : reader.GetString(6)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                K2ServiceLog.LogException(m_ServiceLog, m_Logger, nameof(MagoWebLocksTable), m_CallerName + " " + m_RequestId, ex);
            }
            finally
            {
                conn.Close();
            }
            Locks = Locks.Concat(found).ToList();
        }
    }
}
