// Stand-in for Mono.Android's Android.Database.ICursor: rows of a query, read by a moving position.
namespace Android.Database
{
	public partial interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		int ColumnCount { get; }
		int Position { get; }
		string[] GetColumnNames();
		int GetColumnIndex(string columnName);
		bool MoveToFirst();
		bool MoveToNext();
		bool MoveToPosition(int position);
		string GetString(int columnIndex);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		double GetDouble(int columnIndex);
		bool IsNull(int columnIndex);
		void Close();
		bool IsClosed { get; }
	}
}
