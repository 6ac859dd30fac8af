<%@ WebService Language="C#" Class="Service_PrireVexWse" %>
<%@ Assembly Name="Mono.Data.Sqlite" %>
// Stand-in for the back-end data service that the site's clients WebReference.Service_PrireVexWse and
// WsGESubstitute.Service_Substitute call. It runs their SQL on the SQLite file App_Data/backend.db
// (made by start.sh from schema.sql) once the hash of what they send is right.

using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services;
using Mono.Data.Sqlite;

[WebService(Namespace = "http://tempuri.org/")]
public class Service_PrireVexWse : WebService
{
    private const string secret = "HASH_SECRET_PLACEHOLDER";

    private static bool IsHashOK(string input, string hash)
    {
        byte[] data = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(input + secret));
        return BitConverter.ToString(data).Replace("-", "").ToLower() == hash;
    }

    private string DatabasePath
    {
        get { return Server.MapPath("~/App_Data/backend.db"); }
    }

    // A missing database is not made anew: the service then fails as one that is not available.
    private SqliteConnection Open()
    {
        SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath + ";FailIfMissing=True");
        connection.Open();
        return connection;
    }

    [WebMethod]
    public string ConnectedToDB()
    {
        using (Open())
        {
            return "SQLite " + Path.GetFileName(DatabasePath);
        }
    }

    [WebMethod]
    public DataSet Get(string sql, string hash)
    {
        return GetMultiple(new string[] { sql }, hash);
    }

    [WebMethod]
    public DataSet GetMultiple(string[] sql, string hash)
    {
        if (!IsHashOK(string.Concat(sql), hash))
        {
            return new DataSet("ERROR");
        }
        using (SqliteConnection connection = Open())
        {
            DataSet ds = new DataSet();
            try
            {
                for (int i = 0; i < sql.Length; i++)
                {
                    new SqliteDataAdapter(sql[i], connection).Fill(ds, "Table" + i);
                }
            }
            catch (SqliteException)
            {
                return new DataSet("ERROR");
            }
            return ds;
        }
    }

    // A T-SQL procedure call without EXEC, "schema.procedure 'value', ...", is run as an INSERT
    // into the view named after the procedure, whose trigger does the procedure's work.
    [WebMethod]
    public int Set(string sql, string hash)
    {
        if (!IsHashOK(sql, hash))
        {
            return -1;
        }
        Match procedureCall = Regex.Match(sql, @"^\s*\w+\.(\w+)\s+(.+)$", RegexOptions.Singleline);
        if (procedureCall.Success)
        {
            sql = "INSERT INTO " + procedureCall.Groups[1].Value + " VALUES (" + procedureCall.Groups[2].Value + ")";
        }
        using (SqliteConnection connection = Open())
        {
            try
            {
                return new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
            catch (SqliteException)
            {
                return -1;
            }
        }
    }

    [WebMethod]
    public string GetSeq_no(string tableName, string hash)
    {
        if (!IsHashOK(tableName, hash))
        {
            return "";
        }
        using (SqliteConnection connection = Open())
        {
            SqliteCommand command = new SqliteCommand("UPDATE increment SET last_used = last_used + 1 WHERE table_name = @table_name RETURNING last_used", connection);
            command.Parameters.AddWithValue("@table_name", tableName);
            object lastUsed = command.ExecuteScalar();
            return lastUsed == null ? "" : lastUsed.ToString();
        }
    }

    [WebMethod]
    public bool SaveFileToDB(string sql, byte[] filebinaryarray, string hash)
    {
        if (!IsHashOK(sql + Encoding.ASCII.GetString(filebinaryarray), hash))
        {
            return false;
        }
        using (SqliteConnection connection = Open())
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            command.Parameters.Add(new SqliteParameter(DbType.Binary) { Value = filebinaryarray });
            try
            {
                return command.ExecuteNonQuery() == 1;
            }
            catch (SqliteException)
            {
                return false;
            }
        }
    }
}
