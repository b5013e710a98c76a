/*
 * Parses a single INSERT OR REPLACE line into a column-to-value map. Parse creates a one-use
 * parser, and ParseInsert walks the line once with a shared cursor: keywords, table, column list,
 * VALUES, value list, an optional semicolon, then the end of the text. Each reader skips leading
 * whitespace, consumes its token and leaves the cursor after it. Any mismatch throws a
 * FormatException with a 1-based position.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NanoDropOne.Client.Core.Domain.Importer
{
    /// <summary>
    /// Reads one <c>INSERT OR REPLACE INTO Table (col, ...) VALUES (val, ...)</c> line into its
    /// columns. Values are SQL string literals ('' escapes), blob literals (X'..', read as UTF-8),
    /// numbers or NULL (null). Nothing is executed.
    /// </summary>
    internal sealed class SqlInsertParser
    {
        private const string Prefix = "INSERT OR REPLACE INTO";

        private readonly string _text;
        /// <summary>
        /// Cursor shared by all readers; it only moves forward.
        /// </summary>
        private int _pos;

        private SqlInsertParser(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Parses the line, which must insert into the given table. Throws FormatException otherwise.
        /// </summary>
        public static Dictionary<string, string> Parse(string line, string table)
        {
            // A null line fails with the same exception type as a malformed one.
            if (line == null)
            {
                throw new FormatException("The SQL line is empty.");
            }

            return new SqlInsertParser(line).ParseInsert(table);
        }

        private Dictionary<string, string> ParseInsert(string table)
        {
            SkipSpaces();
            // Compares exactly Prefix.Length characters, ignoring case. A shorter text, or extra
            // spaces between keywords such as "INSERT  OR", gives a nonzero result.
            if (string.Compare(_text, _pos, Prefix, 0, Prefix.Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw Error("expected " + Prefix);
            }

            _pos += Prefix.Length;
            string name = ReadName();
            if (!string.Equals(name, table, StringComparison.OrdinalIgnoreCase))
            {
                throw Error("expected table " + table);
            }

            // Expect skips spaces before the parenthesis, so "Groups (a, b)" and "Groups(a,b)"
            // both parse.
            var columns = ReadList(ReadName);
            SkipSpaces();
            // ReadWord stops at the first non-word character, so "VALUES(" yields "VALUES".
            string keyword = ReadWord();
            if (!string.Equals(keyword, "VALUES", StringComparison.OrdinalIgnoreCase))
            {
                throw Error("expected VALUES");
            }

            var values = ReadList(ReadValue);
            SkipSpaces();
            // At most one semicolon is allowed, and only whitespace may follow it.
            if (_pos < _text.Length && _text[_pos] == ';')
            {
                _pos++;
                SkipSpaces();
            }

            if (_pos < _text.Length)
            {
                throw Error("unexpected text");
            }

            // Checked after the whole line is read, so a syntax error is reported first.
            if (columns.Count != values.Count)
            {
                throw Error("the numbers of columns and values differ");
            }

            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < columns.Count; i++)
            {
                // Duplicate names, compared case-insensitively, keep the last value: (Id, ID)
                // VALUES (1, 2) gives Id = 2.
                result[columns[i]] = values[i];
            }

            return result;
        }

        private List<string> ReadList(Func<string> readItem)
        {
            Expect('(');
            var items = new List<string>();
            while (true)
            {
                // At least one item is read, so "()" or a trailing comma fails inside readItem
                // with "expected a name" or "expected a value".
                items.Add(readItem());
                SkipSpaces();
                if (_pos < _text.Length && _text[_pos] == ',')
                {
                    _pos++;
                    continue;
                }

                Expect(')');
                return items;
            }
        }

        /// <summary>
        /// A table or column name: bare, or quoted with "", [] or ``.
        /// </summary>
        private string ReadName()
        {
            SkipSpaces();
            if (_pos < _text.Length && (_text[_pos] == '"' || _text[_pos] == '`' || _text[_pos] == '['))
            {
                // '[' closes with ']', and the other quotes close with themselves. A doubled quote
                // is not an escape, so the first closing character ends the name.
                char close = _text[_pos] == '[' ? ']' : _text[_pos];
                int end = _text.IndexOf(close, _pos + 1);
                if (end < 0)
                {
                    throw Error("unterminated name");
                }

                string quoted = _text.Substring(_pos + 1, end - _pos - 1);
                _pos = end + 1;
                return quoted;
            }

            string name = ReadWord();
            if (name.Length == 0)
            {
                throw Error("expected a name");
            }

            return name;
        }

        private string ReadValue()
        {
            SkipSpaces();
            if (_pos >= _text.Length)
            {
                throw Error("expected a value");
            }

            char c = _text[_pos];
            if (c == '\'')
            {
                return ReadString();
            }

            // Blob literal: the X is skipped so that ReadString starts at the quote. X'414243'
            // gives the bytes 41 42 43 and the text "ABC". Odd-length or non-hex text makes
            // FromHexString throw FormatException, and invalid UTF-8 bytes become replacement
            // characters.
            if ((c == 'X' || c == 'x') && _pos + 1 < _text.Length && _text[_pos + 1] == '\'')
            {
                _pos++;
                return Encoding.UTF8.GetString(Convert.FromHexString(ReadString()));
            }

            int start = _pos;
            // Bare tokens stay text and are not converted: -1.5e3 stays "-1.5e3".
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || "+-._".IndexOf(_text[_pos]) >= 0))
            {
                _pos++;
            }

            string token = _text.Substring(start, _pos - start);
            if (token.Length == 0)
            {
                throw Error("expected a value");
            }

            // Only an unquoted NULL, in any case, gives null; a quoted 'NULL' stays text.
            return string.Equals(token, "NULL", StringComparison.OrdinalIgnoreCase) ? null : token;
        }

        private string ReadString()
        {
            var builder = new StringBuilder();
            // Steps over the opening quote, so the cursor must be on it.
            _pos++;
            while (_pos < _text.Length)
            {
                char c = _text[_pos++];
                if (c != '\'')
                {
                    builder.Append(c);
                }
                else if (_pos < _text.Length && _text[_pos] == '\'')
                {
                    // Two quotes in a row are one literal quote: 'it''s' reads as it's.
                    builder.Append('\'');
                    _pos++;
                }
                else
                {
                    return builder.ToString();
                }
            }

            throw Error("unterminated string");
        }

        private string ReadWord()
        {
            SkipSpaces();
            int start = _pos;
            // Can return an empty string, so each caller checks the result.
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
            {
                _pos++;
            }

            return _text.Substring(start, _pos - start);
        }

        private void Expect(char c)
        {
            SkipSpaces();
            if (_pos >= _text.Length || _text[_pos] != c)
            {
                throw Error("expected '" + c + "'");
            }

            _pos++;
        }

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }

        private FormatException Error(string what)
        {
            // Adding 1 makes the position 1-based: a failure at index 0 is reported as position 1.
            return new FormatException($"Invalid SQL insert at position {_pos + 1}: {what}.");
        }
    }
}
