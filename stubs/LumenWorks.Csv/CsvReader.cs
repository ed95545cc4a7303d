// Stand-in for the LumenWorks CSV reader (not served by NuGet): written from the callers in 004 and 010,
// which read the server's CSV answers (trades, bars, odds-maker results) record by record.

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads comma-separated records from a <see cref="TextReader"/>, one record at a time.
    /// A field may be quoted with double quotes; inside quotes a doubled quote stands for one quote
    /// and commas and line breaks are part of the value. Unquoted values lose the spaces and tabs
    /// around them. Empty lines are skipped. With headers, the first record names the fields.
    /// Every record has the field count of the first record (or header): a shorter record is
    /// handled by <see cref="MissingFieldAction"/>, a longer one is an error.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private const char Delimiter = ',';
        private const char Quote = '"';

        private readonly TextReader _reader;
        private readonly bool _hasHeaders;
        private readonly StringBuilder _value = new StringBuilder();
        private bool _initialized;
        private string[] _headers = new string[0];
        private readonly Dictionary<string, int> _headerIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private int _fieldCount;
        private string[] _pending;
        private string[] _current;
        private long _recordNumber;

        /// <summary>
        /// Reads records from <paramref name="reader"/>; when <paramref name="hasHeaders"/> is true
        /// the first record holds the field names.
        /// </summary>
        public CsvReader(TextReader reader, bool hasHeaders)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _hasHeaders = hasHeaders;
        }

        /// <summary>What a record with too few fields gives. ParseError unless set.</summary>
        public MissingFieldAction MissingFieldAction { get; set; } = MissingFieldAction.ParseError;

        /// <summary>True when the first record names the fields.</summary>
        public bool HasHeaders
        {
            get { return _hasHeaders; }
        }

        /// <summary>The number of fields in every record.</summary>
        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return _fieldCount;
            }
        }

        /// <summary>The field names of the header record (empty without headers).</summary>
        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return (string[])_headers.Clone();
        }

        /// <summary>The index of the field with this header name, or -1 when there is none.</summary>
        public int GetFieldIndex(string header)
        {
            EnsureInitialized();
            int index;
            return header != null && _headerIndex.TryGetValue(header, out index) ? index : -1;
        }

        /// <summary>Moves to the next record; false at the end of the data.</summary>
        public bool ReadNextRecord()
        {
            EnsureInitialized();
            string[] record = _pending ?? ReadRecord();
            _pending = null;
            _current = record == null ? null : FitToFieldCount(record);
            return _current != null;
        }

        /// <summary>The value of a field of the current record, by index.</summary>
        public string this[int field]
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("There is no current record: call ReadNextRecord first.");
                }
                if (field < 0 || field >= _fieldCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(field), field, "The record has " + _fieldCount + " fields.");
                }
                return _current[field];
            }
        }

        /// <summary>The value of a field of the current record, by header name.</summary>
        public string this[string field]
        {
            get
            {
                if (!_hasHeaders)
                {
                    throw new InvalidOperationException("The data has no headers, so fields have no names.");
                }
                int index = GetFieldIndex(field);
                if (index < 0)
                {
                    throw new ArgumentException("'" + field + "' is not one of the field headers.", nameof(field));
                }
                return this[index];
            }
        }

        /// <summary>Copies the fields of the current record to the start of <paramref name="array"/>.</summary>
        public void CopyCurrentRecordTo(string[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (_current == null)
            {
                throw new InvalidOperationException("There is no current record: call ReadNextRecord first.");
            }
            if (array.Length < _fieldCount)
            {
                throw new ArgumentException("The array holds fewer than " + _fieldCount + " values.", nameof(array));
            }
            Array.Copy(_current, array, _fieldCount);
        }

        /// <summary>Closes the underlying reader.</summary>
        public void Dispose()
        {
            _reader.Dispose();
        }

        /// <summary>
        /// Reads the first record once: with headers it names the fields, without headers it is
        /// kept as the first data record. Either way it sets the field count.
        /// </summary>
        private void EnsureInitialized()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            string[] first = ReadRecord();
            if (first == null)
            {
                return;
            }
            _fieldCount = first.Length;
            if (_hasHeaders)
            {
                _headers = first;
                for (int i = 0; i < first.Length; i++)
                {
                    if (!_headerIndex.ContainsKey(first[i]))
                    {
                        _headerIndex.Add(first[i], i);
                    }
                }
            }
            else
            {
                _pending = first;
            }
        }

        private string[] FitToFieldCount(string[] record)
        {
            if (record.Length > _fieldCount)
            {
                throw new InvalidDataException("Record " + _recordNumber + " has " + record.Length + " fields; " + _fieldCount + " expected.");
            }
            if (record.Length == _fieldCount)
            {
                return record;
            }
            if (MissingFieldAction == MissingFieldAction.ParseError)
            {
                throw new InvalidDataException("Record " + _recordNumber + " has " + record.Length + " fields; " + _fieldCount + " expected.");
            }
            string filler = MissingFieldAction == MissingFieldAction.ReplaceByEmpty ? string.Empty : null;
            string[] full = new string[_fieldCount];
            Array.Copy(record, full, record.Length);
            for (int i = record.Length; i < _fieldCount; i++)
            {
                full[i] = filler;
            }
            return full;
        }

        /// <summary>Parses the next non-empty line (with the quoted line breaks it holds); null at the end.</summary>
        private string[] ReadRecord()
        {
            while (_reader.Peek() == '\r' || _reader.Peek() == '\n')
            {
                _reader.Read();
            }
            if (_reader.Peek() < 0)
            {
                return null;
            }
            _recordNumber++;
            List<string> fields = new List<string>();
            while (true)
            {
                _value.Clear();
                while (_reader.Peek() == ' ' || _reader.Peek() == '\t')
                {
                    _reader.Read();
                }
                bool quoted = _reader.Peek() == Quote;
                if (quoted)
                {
                    _reader.Read();
                    ReadQuotedValue();
                }
                int c;
                while (true)
                {
                    c = _reader.Read();
                    if (c < 0 || c == '\n' || c == '\r' || c == Delimiter)
                    {
                        break;
                    }
                    // After a closing quote only the characters that are not blanks are kept.
                    if (!quoted || (c != ' ' && c != '\t'))
                    {
                        _value.Append((char)c);
                    }
                }
                string value = _value.ToString();
                fields.Add(quoted ? value : value.TrimEnd(' ', '\t'));
                if (c == Delimiter)
                {
                    continue;
                }
                if (c == '\r' && _reader.Peek() == '\n')
                {
                    _reader.Read();
                }
                return fields.ToArray();
            }
        }

        /// <summary>Reads a quoted value up to its closing quote; the opening quote is already read.</summary>
        private void ReadQuotedValue()
        {
            while (true)
            {
                int c = _reader.Read();
                if (c < 0)
                {
                    throw new InvalidDataException("Record " + _recordNumber + " ends inside a quoted field.");
                }
                if (c == Quote)
                {
                    if (_reader.Peek() != Quote)
                    {
                        return;
                    }
                    _reader.Read();
                }
                _value.Append((char)c);
            }
        }
    }
}
