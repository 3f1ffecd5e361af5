// Stand-in for Mono.Android's Android.Database.MatrixCursor: a cursor over rows kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Database
{
	public partial class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] _columns;
		readonly List<object[]> _rows = new List<object[]>();

		public MatrixCursor(string[] columnNames) { _columns = columnNames; }

		public void AddRow(object[] columnValues) => _rows.Add(columnValues);

		public int Count => _rows.Count;
		public int ColumnCount => _columns.Length;
		public int Position { get; private set; } = -1;
		public bool IsClosed { get; private set; }

		public string[] GetColumnNames() => _columns;
		public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

		public bool MoveToPosition(int position)
		{
			Position = Math.Max(-1, Math.Min(position, _rows.Count));
			return Position >= 0 && Position < _rows.Count;
		}

		public bool MoveToFirst() => MoveToPosition(0);
		public bool MoveToNext() => MoveToPosition(Position + 1);

		object Value(int column) => _rows[Position][column];

		public string GetString(int columnIndex) => Convert.ToString(Value(columnIndex), CultureInfo.InvariantCulture);
		public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex), CultureInfo.InvariantCulture);
		public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex), CultureInfo.InvariantCulture);
		public double GetDouble(int columnIndex) => Convert.ToDouble(Value(columnIndex), CultureInfo.InvariantCulture);
		public bool IsNull(int columnIndex) => Value(columnIndex) == null;
		public void Close() => IsClosed = true;
	}
}
