// Stand-in for the CA's certificate-view COM library (CERTADMINLib) and the CA database it reads.
// Config "Server\CA Name" opens the tab-separated file <CA_DATABASE_DIR>/Server/CA Name.tsv: its
// first line holds the column display names in schema order, each further line one request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CERTADMINLib
{
    public interface IEnumCERTVIEWROW
    {
        void Reset();
        int Next();
        IEnumCERTVIEWCOLUMN EnumCertViewColumn();
    }

    public interface IEnumCERTVIEWCOLUMN
    {
        int Next();
        string GetDisplayName();
        object GetValue(int flags);
    }

    public class CCertView
    {
        private string[] m_names;
        private List<string[]> m_rows;
        private List<int> m_columns = new List<int>();

        public void OpenConnection(string config) {
            int slash = config.IndexOf('\\');
            if (slash < 0) {
                throw new ArgumentException("The CA config must be \"Server\\CA Name\".", "config");
            }
            string dir = Environment.GetEnvironmentVariable("CA_DATABASE_DIR");
            string file = Path.Combine(String.IsNullOrEmpty(dir) ? "." : dir,
                config.Substring(0, slash), config.Substring(slash + 1) + ".tsv");
            List<string> lines = File.ReadAllLines(file).Where(line => line.Length > 0).ToList();
            m_names = lines[0].Split('\t');
            m_rows = lines.Skip(1).Select(line => line.Split('\t')).ToList();
        }

        /// <summary>
        /// fResultColumn is ignored and the schema's column count is always returned, whereas the
        /// real view can also return the number of result columns.
        /// </summary>
        public int GetColumnCount(int fResultColumn) {
            return m_names.Length;
        }

        /// <summary>
        /// cResultColumn is ignored and earlier choices are only cleared, so the SetResultColumn
        /// calls that follow decide how many columns each row yields.
        /// </summary>
        public void SetResultColumnCount(int cResultColumn) {
            m_columns.Clear();
        }

        // Only the form the program calls: seek greater than value (16), ascending sort (1).
        public void SetRestriction(int ColumnIndex, int SeekOperator, int SortOrder, ref object pvarValue) {
            object value = pvarValue;
            m_rows = m_rows.Where(row => Comparer<object>.Default.Compare(Value(row, ColumnIndex), value) > 0)
                .OrderBy(row => Value(row, ColumnIndex), Comparer<object>.Default).ToList();
        }

        public void SetResultColumn(int ColumnIndex) {
            m_columns.Add(ColumnIndex);
        }

        public IEnumCERTVIEWROW OpenView() {
            return new ViewRows(this);
        }

        // A whole number is an int, a "yyyy-MM-dd HH:mm:ss" text a DateTime, an empty cell null.
        private static object Value(string[] row, int column) {
            string cell = column < row.Length ? row[column] : "";
            int number;
            DateTime date;
            if (cell == "") {
                return null;
            }
            if (Int32.TryParse(cell, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) {
                return number;
            }
            if (DateTime.TryParseExact(cell, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) {
                return date;
            }
            return cell;
        }

        private class ViewRows : IEnumCERTVIEWROW
        {
            private CCertView m_view;
            private int m_row = -1;

            public ViewRows(CCertView view) {
                m_view = view;
            }

            public void Reset() {
                m_row = -1;
            }

            public int Next() {
                m_row++;
                if (m_row >= m_view.m_rows.Count) {
                    m_row = m_view.m_rows.Count;
                    return -1;
                }
                return m_row;
            }

            public IEnumCERTVIEWCOLUMN EnumCertViewColumn() {
                return new ViewColumns(m_view, m_view.m_rows[m_row]);
            }
        }

        private class ViewColumns : IEnumCERTVIEWCOLUMN
        {
            private CCertView m_view;
            private string[] m_row;
            private int m_column = -1;

            public ViewColumns(CCertView view, string[] row) {
                m_view = view;
                m_row = row;
            }

            public int Next() {
                m_column++;
                if (m_column >= m_view.m_columns.Count) {
                    m_column = m_view.m_columns.Count;
                    return -1;
                }
                return m_column;
            }

            public string GetDisplayName() {
                return m_view.m_names[m_view.m_columns[m_column]];
            }

            /// <summary>
            /// flags is ignored: a cell comes back as int, DateTime, string or null whatever output
            /// format is asked for, unlike the real view, whose flags choose how values are
            /// returned.
            /// </summary>
            public object GetValue(int flags) {
                return Value(m_row, m_view.m_columns[m_column]);
            }
        }
    }
}
