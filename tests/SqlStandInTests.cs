using Microsoft.Data.SqlClient;
using MideNex;
using Xunit;

namespace Tests
{
    public class SqlStandInTests
    {
        [Fact]
        public void CodeConnectionsQueryTheDatabasesAndRefuseAWrongPassword()
        {
            using var sql = new SqlServerHost();
            sql.Run("K2Config", "INSERT INTO [EB_Configurations] ([ConfigurationGUID],[MaxHosts],[MaxCompanies]) VALUES ('A',3,1) " +
                                "INSERT INTO [EB_Configurations] ([ConfigurationGUID],[MaxHosts],[MaxCompanies]) VALUES ('B',5,2)");

            using SqlConnection conn = sql.Sql<K2ConfigSql>("K2Config").NewSQLConnection(null, null);
            conn.Open();
            var outer = new SqlCommand("SELECT [ConfigurationGUID] FROM [EB_Configurations] WHERE [ConfigurationGUID]<>@Not ORDER BY [ConfigurationGUID]", conn);
            outer.Parameters.AddWithValue("@Not", "none");
            var found = new List<string>();
            using (SqlDataReader reader = outer.ExecuteReader())
            {
                while (reader.Read())
                {
                    var inner = new SqlCommand("SELECT ISNULL(MIN([MaxHosts]),0) FROM [EB_Configurations] WHERE [ConfigurationGUID]=@Code", conn);
                    inner.Parameters.AddWithValue("@Code", reader.GetString(0));
                    using SqlDataReader nested = inner.ExecuteReader();
                    Assert.True(nested.Read());
                    found.Add(reader.GetString(0) + "=" + nested.GetInt16(0));
                }
            }
            Assert.Equal(new[] { "A=3", "B=5" }, found);

            K2ConfigSql wrong = sql.Sql<K2ConfigSql>("K2Config");
            wrong.password = K2Crypt.EncryptConfigValue("wrong", null, null);
            var refused = Assert.Throws<SqlException>(() => wrong.NewSQLConnection(null, null).Open());
            Assert.Equal(18456, refused.Number);
        }
    }
}
