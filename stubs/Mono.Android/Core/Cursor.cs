// Stand-in for Android's ICursor, and a cursor over rows in memory (the device's providers).
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        int ColumnCount { get; }
        bool MoveToFirst();
        bool MoveToNext();
        string GetString(int columnIndex);
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        void Close();
    }

    class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<string[]> rows;
        int position = -1;
        internal ListCursor(string[] columns, List<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }
        public int Count => rows.Count;
        public int ColumnCount => columns.Length;
        public bool MoveToFirst() { return (position = 0) < Count; }
        public bool MoveToNext() { return ++position < Count || (position = Count) < 0; }
        /// <summary>
        /// Reading before MoveToFirst, or after MoveToNext has run past the end, throws
        /// ArgumentOutOfRangeException here, where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) { return rows[position][columnIndex]; }
        public int GetColumnIndex(string columnName) { return Array.IndexOf(columns, columnName); }
        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = GetColumnIndex(columnName);
            return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        }
        public void Close() { rows.Clear(); }
    }
}
