// Stand-in for dbForge Studio's API (its data export): objects written as CSV through CsvHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper;

namespace Devart.DbForge.DataExport
{
    public enum FileFormats { Csv }

    public enum RowExportAction { Export, Abort }

    public class DataColumnMapping
    {
        public bool ExportColumn { get; set; }
        public string SourceColumnName { get; set; }
        public string ExportColumnName { get; set; }
    }

    public class DataExportTableMap : List<DataColumnMapping>
    {
        public DataExportTableMap(FileFormats format)
        {
            Format = format;
        }

        public FileFormats Format { get; private set; }
    }

    /// <summary>Rows to export: objects whose properties are the source columns.</summary>
    public class ObjectDataSource : IDisposable
    {
        public ObjectDataSource(IEnumerable items)
        {
            Items = items;
        }

        public IEnumerable Items { get; private set; }

        public void Dispose()
        {
            Items = null;
        }
    }

    public class RowExportEventArgs : EventArgs
    {
        public RowExportEventArgs(object row)
        {
            Row = row;
        }

        public object Row { get; private set; }
        public RowExportAction Action { get; set; }
    }
}

namespace Devart.DbForge.DataExport.Csv
{
    public class CsvExport
    {
        public ObjectDataSource DataSource { get; set; }
        public DataExportTableMap Columns { get; set; }

        /// <summary>Raised before each row; Abort ends the export, keeping the rows written.</summary>
        public event EventHandler<RowExportEventArgs> RowExporting;

        public void Export(Stream stream)
        {
            List<DataColumnMapping> columns = Columns.FindAll(c => c.ExportColumn);
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (CsvWriter csv = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                foreach (DataColumnMapping column in columns)
                    csv.WriteField(column.ExportColumnName);
                csv.NextRecord();
                foreach (object row in DataSource.Items)
                {
                    RowExportEventArgs args = new RowExportEventArgs(row);
                    if (RowExporting != null)
                        RowExporting(this, args);
                    if (args.Action == RowExportAction.Abort)
                        break;
                    foreach (DataColumnMapping column in columns)
                        csv.WriteField(row.GetType().GetProperty(column.SourceColumnName).GetValue(row, null));
                    csv.NextRecord();
                }
            }
        }
    }
}
