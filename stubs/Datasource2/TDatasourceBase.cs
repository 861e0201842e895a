// Stand-in for the host's datasource framework, which can't be had here: only what the Workbooks
// plug-in uses, and Import, by which a host drives one import.
using System;
using System.Collections.Generic;

namespace CloudCTI.Datasource2
{
    public enum TDatasourceFieldTypeEnum
    {
        ddfString,
        ddfPhoneNumber
    }

    public enum TDatasourceLogLevelEnum
    {
        ddllDebug,
        ddllInfo,
        ddllError
    }

    public class TDatasourceField
    {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public TDatasourceFieldTypeEnum FieldType { get; set; }
    }

    public abstract class TDatasourceBase
    {
        private readonly List<TDatasourceField> mFields = new List<TDatasourceField>();

        /// <summary>
        /// Raised for each message the datasource logs.
        /// </summary>
        public event Action<TDatasourceLogLevelEnum, string> LogEvent;

        /// <summary>
        /// Set by the datasource when the import failed.
        /// </summary>
        public bool Failed { get; set; }

        public List<TDatasourceField> Fields
        {
            get { return mFields; }
        }

        protected virtual void InitializeDatasource(string aJsonDatasourceSettings, bool aFullImport)
        {
        }

        protected abstract void CreateDatasourceFields();

        protected abstract int? GetTotal();

        protected abstract bool AddDatasourceRows(ref int aIndex, int aRequestSize, int? aTotal, List<string[]> aList);

        protected void AddDatasourceField(TDatasourceField aField)
        {
            mFields.Add(aField);
        }

        protected void FireLogEvent(TDatasourceLogLevelEnum aLevel, string aMessage)
        {
            LogEvent?.Invoke(aLevel, aMessage);
        }

        /// <summary>
        /// Initialises the datasource, creates its fields, gets its total, then asks for batches of
        /// aRequestSize rows, each in a new list, until it returns false; returns all rows.
        /// </summary>
        public List<string[]> Import(string aJsonDatasourceSettings, bool aFullImport, int aRequestSize)
        {
            InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            CreateDatasourceFields();
            int? total = GetTotal();
            List<string[]> rows = new List<string[]>();
            int index = 0;
            bool more;
            do
            {
                List<string[]> batch = new List<string[]>();
                more = AddDatasourceRows(ref index, aRequestSize, total, batch);
                rows.AddRange(batch);
            }
            while (more);
            return rows;
        }
    }
}
