/*
 * Writes the currently selected database objects to a new CSV file as a cancellable load
 * operation. Columns come from reflection over DbObjectInfo. Only properties marked with a string
 * resource attribute are exported, under the attribute's text as header.
 */
using System;
using System.Linq;
using System.Threading;
using CompileContexts;
using DbObjects;
using Devart.DbForge;
using Devart.DbForge.DataExport;
using Devart.DbForge.DataExport.Csv;

namespace CsvExporting
{
    class ExportToCsv : ObjectLoadOperation
    {
        private string _fileName;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExportToCsv(CompileContext context, string fileName)
            : base(context)
        {
            this._fileName = fileName;
        }

        protected override void Execute(CancellationToken token)
        {
            using (ObjectDataSource data = new ObjectDataSource(Context.Selection.SelectedObjects))
            {
                CsvExport export = new CsvExport();
                export.DataSource = data;
                export.Columns = CreateCsvExportOptions();
                // Cancellation does not throw here; each row checks the token and, once
                // cancellation is requested, aborts the export.
                export.RowExporting += delegate(object sender, RowExportEventArgs e)
                {
                    if (token.IsCancellationRequested)
                        e.Action = RowExportAction.Abort;
                };
                // CreateNew makes the FileStream constructor throw IOException if the file already
                // exists, so an existing file is never overwritten.
                using (System.IO.FileStream stream = new System.IO.FileStream(_fileName, System.IO.FileMode.CreateNew))
                    export.Export(stream);
            }
        }

        private DataExportTableMap CreateCsvExportOptions()
        {
            DataExportTableMap csvExportOptions = new DataExportTableMap(FileFormats.Csv);
            // Column order follows the order GetProperties returns, which reflection does not
            // guarantee.
            System.Reflection.PropertyInfo[] properties = typeof(DbObjectInfo).GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                object[] resourcesAttribs = properties[i].GetCustomAttributes(true);
                Devart.Shell.StringResourceAttribute strAttribute = resourcesAttribs.FirstOrDefault(x => x is Devart.Shell.StringResourceAttribute) as Devart.Shell.StringResourceAttribute;
                if (strAttribute != null)
                {
                    DataColumnMapping column = new DataColumnMapping();
                    column.ExportColumn = true;
                    // The property name identifies the source column, and the resource text
                    // becomes its CSV header.
                    column.SourceColumnName = properties[i].Name;
                    column.ExportColumnName = strAttribute.GetValue();
                    csvExportOptions.Add(column);
                }
            }
            return csvExportOptions;
        }
    }
}
