/*
 * Thin helpers over Android SQLite for opening a database file, checking for a table, running
 * statements and reading whole result sets as rows of strings. The caller owns the returned
 * database and must close it.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace com.torvevan.inkstone
{
    //数据访问工具
    public class SqlHelper
    {
        //执行SQL语句无返回数据，返回0执行成功，-1执行失败
        public static int ExecuteSqlNoQuery(SQLiteDatabase db, string sql)
        {
            // The exception itself is discarded, so callers learn only that the result was -1.
            int res = 0;
            try
            {
                db.ExecSQL(sql);
            }
            catch (Exception er)
            {
                res = -1;
            }
            return res;
        }

        //判断表是否存在
        public static bool TableExists(SQLiteDatabase db,string tablename)
        {
            bool res = false;
            // The table name is bound as a parameter, and a null name is passed as an empty
            // string.
            string sql = "SELECT * FROM sqlite_master where type='table' and name=?";
            var cursor = db.RawQuery(sql, new[] { tablename ?? "" });
            if (cursor.Count > 0)
            {
                res = true;
            }
            cursor.Close();
            return res;
        }

        public static List<List<String>> ExecuteSqlData(SQLiteDatabase db, string sql)
        {
            return ExecuteSqlData(db, sql, null);
        }

        //执行含有返回值的SQL语句
        public static List<List<String>> ExecuteSqlData(SQLiteDatabase db, string sql, string[] selectionArgs)
        {            
            // Each row becomes a list of column values read as strings, in cursor column order. An
            // empty result gives an empty list, and the cursor is closed before returning.
            var cursor = db.RawQuery(sql, selectionArgs);
            cursor.MoveToFirst();
            List<List<String>> table = new List<List<String>>();
            int rowNum = cursor.Count;
            for (int i = 0; i < rowNum; i++)
            {
                List<String> row = new List<String>();
                for (int j = 0; j < cursor.ColumnCount; j++)
                {
                    row.Add(cursor.GetString(j));

                }
                table.Add(row);
                cursor.MoveToNext();
            }
            cursor.Close();
            return table;
        }
        //打开连接
        public static SQLiteDatabase OpenDatabase(string dbname)
        {
            // Opens the named database in the application's database directory, creating the file
            // if it does not exist, with the MultiProcess mode flag.
            return global::Android.App.Application.Context.OpenOrCreateDatabase(dbname, FileCreationMode.MultiProcess, null);
        }

        //关闭连接
        public static void Close(SQLiteDatabase db)
        {
            db.Close();
        }
    }
}
