// Stand-in for CSLA .NET's Csla.Data.SafeDataReader: reads columns by name, a database null
// reading as "", 0, false, DateTime.MinValue or null.
using System;
using System.Data;

namespace Csla.Data
{
    /// <summary>
    /// Unlike CSLA's SafeDataReader, this class does not implement IDataReader and offers only
    /// these members.
    /// </summary>
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader _dataReader;

        public SafeDataReader(IDataReader dataReader)
        {
            _dataReader = dataReader;
        }

        public bool Read() => _dataReader.Read();

        public int GetOrdinal(string name) => _dataReader.GetOrdinal(name);

        public object GetValue(int i) => _dataReader.IsDBNull(i) ? null : _dataReader.GetValue(i);

        public string GetString(string name) => IsNull(name, out int i) ? string.Empty : _dataReader.GetString(i);

        public int GetInt32(string name) => IsNull(name, out int i) ? 0 : _dataReader.GetInt32(i);

        public bool GetBoolean(string name) => !IsNull(name, out int i) && _dataReader.GetBoolean(i);

        public decimal GetDecimal(string name) => IsNull(name, out int i) ? 0 : _dataReader.GetDecimal(i);

        public DateTime GetDateTime(string name) => IsNull(name, out int i) ? DateTime.MinValue : _dataReader.GetDateTime(i);

        public long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            return IsNull(name, out int i) ? 0 : _dataReader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        }

        private bool IsNull(string name, out int i)
        {
            i = _dataReader.GetOrdinal(name);
            return _dataReader.IsDBNull(i);
        }

        public void Dispose() => _dataReader.Dispose();
    }
}
