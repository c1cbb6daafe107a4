/*
 * Keeps a bounded, date-keyed list of records (a running number, path, name and date) in an SQLite
 * table, creating the file and the table on first use. One connection is opened in the constructor
 * and shared by every method. Insert deletes the row with the smallest date once the count exceeds
 * the limit, then adds the new row, by default inside its own transaction. The reads page through
 * rows newest date first, or pick one row by its position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Data.Common;

namespace Stan.Tools
{
  /// <summary>
  /// Класс, работающий с sql-базой для быстрого доступа к миниатюрам изображений
  /// </summary>
  public class SQLLite
  {
    private string dbFileName;

    private string dbTable;

    private SQLiteConnection connection;

    private SQLiteFactory sqlFactory;

    /// <summary>
    /// Row limit passed to the constructor; Insert lets the table reach one row more than this.
    /// </summary>
    private int maxRecorsInDB;

    /// <summary>
    /// Value written to the num column by the next Insert; it starts at 1 for every new instance,
    /// is never read back from the table, and is incremented even when the insert then fails.
    /// </summary>
    private int cnt = 1;

    public SQLLite(string dbName, string dbTable, int maxSize)
    {
      bool isExist = true;
      dbFileName = dbName;
      this.dbTable = dbTable;
      maxRecorsInDB = maxSize;

      // A missing file is created empty and flagged so that the table is built below; for an
      // existing file the CREATE TABLE step is skipped, so the table must already be there.
      if (!File.Exists(dbName))
      {
        isExist = false;
        SQLiteConnection.CreateFile(dbName);
      }


      // GetFactory looks the provider up by its invariant name and throws if System.Data.SQLite is
      // not registered with ADO.NET.
      sqlFactory = (SQLiteFactory)DbProviderFactories.GetFactory("System.Data.SQLite");
      connection = (SQLiteConnection)sqlFactory.CreateConnection();
      connection.ConnectionString = "Data Source = " + dbFileName + ";New=True;Version=3";

      if (connection.State == System.Data.ConnectionState.Closed ||
            connection.State == System.Data.ConnectionState.Broken)
      { connection.Open(); }

      if (!isExist)
      {
        SQLiteCommand myAdoSqlCommand = new SQLiteCommand(connection);
        // date is unique, so inserting two records with the same date fails; num_auto is the
        // number the database gives each row.
        myAdoSqlCommand.CommandText = "CREATE TABLE " + dbTable+ @" (
                     [num] INTEGER  NOT NULL,
                     [num_auto] INTEGER PRIMARY KEY AUTOINCREMENT,
                     [path] char(100) NOT NULL,
                     [Name] char(20) NOT NULL,
                     [date] INTEGER UNIQUE NOT NULL,
                     [time] TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL
                     );";
        myAdoSqlCommand.CommandType = System.Data.CommandType.Text;
        myAdoSqlCommand.ExecuteNonQuery();
        myAdoSqlCommand.Dispose();
      }
    }

    /// <summary>
    /// With beginTransaction false no BEGIN, COMMIT or ROLLBACK is sent, so the trim and the insert
    /// run in whatever transaction the caller has open. SQLite rejects a BEGIN inside an open
    /// transaction, so callers that wrap several inserts in their own BeginTransaction and
    /// EndTransaction pass false. Returns false when no row was written; a failing statement is
    /// rethrown.
    /// </summary>
    public bool Insert(shDBRecord record, bool beginTransaction = true)
    {
      SQLiteCommand myAdoSqlCommand = null;

      try
      {
        if (connection.State == System.Data.ConnectionState.Closed ||
          connection.State == System.Data.ConnectionState.Broken) { connection.Open(); }

        if (beginTransaction)
        {
// #1 ускоряем запись в базу
          BeginTransaction();
        }

        myAdoSqlCommand = new SQLiteCommand(connection);
        myAdoSqlCommand.CommandType = System.Data.CommandType.Text;

// #2 проверяем переполнение стека, при превышении удаляем верхнюю запись
        int amRecords = GetAmRecords();

        // The count is taken before inserting. With a limit of 100: at 100 rows nothing is deleted
        // and the insert makes 101; at 101 rows the oldest date is deleted and the insert brings
        // the count back to 101. One row at most goes per call.
        if( maxRecorsInDB < amRecords)
        { // запись SELECT  MIN(date) FROM profit_data возвращате дату самой старой записи
          myAdoSqlCommand.CommandText =
            String.Format("delete from {0} where date=(Select MIN(date) FROM {0} LIMIT 1);", dbTable);
          myAdoSqlCommand.ExecuteNonQuery();
        }

// #3 записываем
        myAdoSqlCommand.CommandText = "INSERT INTO '" + dbTable + "' (num, path,name,date) VALUES (@num, @path, @name, @date)";
        myAdoSqlCommand.Parameters.AddWithValue("@num", cnt++);
        myAdoSqlCommand.Parameters.AddWithValue("@path", record.path);
        myAdoSqlCommand.Parameters.AddWithValue("@name", record.name);
        myAdoSqlCommand.Parameters.AddWithValue("@date", record.date);

        // Returning here still runs the finally block, so the transaction is committed.
        if (myAdoSqlCommand.ExecuteNonQuery() < 1) { return false; }
      }
      catch (Exception ex)
      {
        // A failed insert rolls back the delete too, so no record is lost; COMMIT is then skipped.
        if (beginTransaction)
        {
          RollbackTransaction();
          beginTransaction = false;
        }
        throw ex;
      }
      finally
      {
        if (beginTransaction)
        {
          EndTransaction();
        }
        if (myAdoSqlCommand != null) { myAdoSqlCommand.Dispose(); }
      }


      return true;
    }

    /// <summary>
    /// Returns rows newest date first, skipping from rows and taking to minus from of them, or null
    /// when that window holds no rows. Example: from 10 and to 30 give LIMIT 20 OFFSET 10, the 11th
    /// to 30th newest. to equal to from asks for LIMIT 0 and yields null; to below from makes the
    /// List capacity negative, which throws before any query.
    /// </summary>
    public List<shDBRecord> GetRecords(int from, int to)
    {
      SQLiteCommand myAdoSqlCommand = null;

      if (connection.State == System.Data.ConnectionState.Closed) { connection.Open(); }

      int amRecords = to - from;

      List<shDBRecord> ret = new List<shDBRecord>(amRecords);

      try
      {
        myAdoSqlCommand = new SQLiteCommand(connection);
        myAdoSqlCommand.CommandType = System.Data.CommandType.Text;

        myAdoSqlCommand.CommandText = "SELECT * FROM '" + dbTable + "' ORDER BY date DESC Limit " +
                                        amRecords.ToString() + " OFFSET " + from.ToString();

        using (SQLiteDataReader reader = myAdoSqlCommand.ExecuteReader())
        {
          if (reader.HasRows)
          {
            while (reader.Read())
            {
              shDBRecord rc = new shDBRecord();

              // Column 0 is num, the first column of the table created in the constructor.
              rc.iNum = reader.GetInt32(0);
              rc.path = (string)reader["path"];
              rc.name = (string)reader["name"];
              rc.date = (long)reader["date"];
              rc.num_auto = (long)reader["num_auto"];

              ret.Add(rc);
            }
          }
          else
          {
            return null;
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        if (myAdoSqlCommand != null) { myAdoSqlCommand.Dispose(); }
      }

      return ret;
    }

    /// <summary>
    /// num is a zero-based position; a position past the last row returns null.
    /// </summary>
    public shDBRecord GetRecord( int num)
    {
      SQLiteCommand myAdoSqlCommand = null;

      if (connection.State == System.Data.ConnectionState.Closed) { connection.Open(); }

      shDBRecord ret = null;
      
      try
      {
        myAdoSqlCommand = new SQLiteCommand(connection);
        myAdoSqlCommand.CommandType = System.Data.CommandType.Text;

        // There is no ORDER BY, so the num-th row follows SQLite's table order, which is by
        // num_auto, the order of insertion.
        myAdoSqlCommand.CommandText = "SELECT * FROM '" + dbTable + "' Limit 1 OFFSET " + num.ToString();

        using (SQLiteDataReader reader = myAdoSqlCommand.ExecuteReader())
        {
          if (reader.HasRows)
          {
            reader.Read();
              ret = new shDBRecord();

              ret.iNum = reader.GetInt32(0);
              ret.path = (string)reader["path"];
              ret.name = (string)reader["name"];
              ret.date = (long)reader["date"];
              ret.num_auto = (long)reader["num_auto"];

            
          }
          else
          {
            ret = null;
          }
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        if (myAdoSqlCommand != null) { myAdoSqlCommand.Dispose(); }
      }

      return ret;
    }

    /// <summary>
    /// Insert calls this inside its own transaction, so the count includes rows added earlier in
    /// that transaction.
    /// </summary>
    public int GetAmRecords()
    {
      if (connection.State == System.Data.ConnectionState.Closed) { connection.Open(); }

      using (SQLiteCommand myAdoSqlCommand = new SQLiteCommand(connection))
      {
        myAdoSqlCommand.CommandText = "SELECT COUNT(*) FROM " + dbTable;
        myAdoSqlCommand.CommandType = System.Data.CommandType.Text;

        return Convert.ToInt32(myAdoSqlCommand.ExecuteScalar());
      }
    }

    public void Close()
    {
      // Only closes the connection; Insert, the Get methods and GetAmRecords open it again when
      // they find it closed.
      if (connection.State != System.Data.ConnectionState.Closed && connection != null)
      { connection.Close(); }
    }

    public void BeginTransaction()
    {
      // These three send plain SQL on the shared connection without opening it first; each
      // BeginTransaction needs a later EndTransaction or RollbackTransaction.
      using (SQLiteCommand sqlCommand = new SQLiteCommand("BEGIN TRANSACTION;", connection))
      {
        sqlCommand.CommandType = System.Data.CommandType.Text;
        sqlCommand.ExecuteNonQuery();
        sqlCommand.Dispose();
      }
    }

    public void EndTransaction()
    {
      using (SQLiteCommand sqlCommand = new SQLiteCommand("COMMIT;", connection))
      {
        sqlCommand.CommandType = System.Data.CommandType.Text;
        sqlCommand.ExecuteNonQuery();
        sqlCommand.Dispose();
      }
    }

    public void RollbackTransaction()
    {
      using (SQLiteCommand sqlCommand = new SQLiteCommand("ROLLBACK;", connection))
      {
        sqlCommand.CommandType = System.Data.CommandType.Text;
        sqlCommand.ExecuteNonQuery();
      }
    }
  }

  /// <summary>
  /// One row of the table; preview has no column there and is left null by GetRecords and
  /// GetRecord.
  /// </summary>
  public class shDBRecord
  {
    public long num_auto;
    public int iNum;
    public string path;
    public string name;
    public long date;
    public byte[] preview;
  }


}
