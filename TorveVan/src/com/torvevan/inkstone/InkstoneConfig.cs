/*
 * Stores string settings as key/value rows in the InkstoneConfig table of Inkstone.db, creating
 * the table on first use. Each call opens the database, works on it and closes it, so nothing is
 * held between calls. Null keys and values are stored as empty strings.
 */
using System.Collections.Generic;
using Android.Database.Sqlite;
using Android.Widget;


namespace com.torvevan.inkstone
{
    //配置文件
    public class InkstoneConfig
    {
        public static void SetConfiguration(string key, string value)
        {
            key = key ?? "";
            SQLiteDatabase db = SqlHelper.OpenDatabase("Inkstone.db");
            try
            {
                if (SqlHelper.TableExists(db, "InkstoneConfig") == false)
                {
                    db.ExecSQL("CREATE TABLE InkstoneConfig (KeyWord varchar(100) not null,Value varchar(500))");
                    db.ExecSQL("INSERT INTO InkstoneConfig(KeyWord,Value) VALUES (?,?)", new Java.Lang.Object[] { key, value ?? "" });
                }
                else
                {
                    // Updates when a row with this key exists and inserts otherwise; an update
                    // changes every row that shares the key.
                    List<List<string>> datas = SqlHelper.ExecuteSqlData(db, "SELECT Value FROM InkstoneConfig WHERE KeyWord=?", new[] { key });
                    if (datas.Count > 0)
                        db.ExecSQL("UPDATE  InkstoneConfig SET Value=? WHERE KeyWord=?", new Java.Lang.Object[] { value ?? "", key });
                    else {
                        db.ExecSQL("INSERT INTO InkstoneConfig(KeyWord,Value) VALUES (?,?)", new Java.Lang.Object[] { key, value ?? "" });
                    }
                }
            }
            finally
            {
                db.Close();
            }
        }
        /// <summary>
        /// Returns the stored value for key, or stores dvalue and returns it when none exists. For
        /// example, on a fresh database GetConfiguration("a", "x") creates the table, inserts a/x
        /// and reads back "x". On any exception it shows the error as a toast and returns dvalue.
        /// </summary>
        public static string GetConfiguration(string key, string dvalue)
        {
            key = key ?? "";
            SQLiteDatabase db = SqlHelper.OpenDatabase("Inkstone.db");
            try
            {
                if (SqlHelper.TableExists(db, "InkstoneConfig") == false)
                {
                    db.ExecSQL("CREATE TABLE InkstoneConfig (KeyWord varchar(100) not null,Value varchar(500))");
                    db.ExecSQL("INSERT INTO InkstoneConfig(KeyWord,Value) VALUES (?,?)", new Java.Lang.Object[] { key, dvalue ?? "" });
                }

                List<List<string>> datas = SqlHelper.ExecuteSqlData(db, "SELECT Value FROM InkstoneConfig WHERE KeyWord=?", new[] { key });
                if (datas.Count > 0)
                    dvalue = datas[0][0];
                else
                {
                    db.ExecSQL("INSERT INTO InkstoneConfig(KeyWord,Value) VALUES (?,?)", new Java.Lang.Object[] { key, dvalue ?? "" });
                }
                db.Close();
            }
            catch (System.Exception ex)
            {
                db.Close();
                Toast.MakeText(Torvevan.JSIBaseClass.MainActivity.BaseContext, ex.ToString(), ToastLength.Long).Show();
            }
            return dvalue;
        }
    }
}
