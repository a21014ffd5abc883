/*
 * Builds a typed DataSet holding one table of error rows, each with five text columns exposed as
 * read-only row properties. The constructor creates the table and adds it to Tables, so the
 * error_flat property and Tables["error_flat"] are the same object. The table's overrides make the
 * rows it creates error_flatRow instances.
 */
#pragma warning disable 1591

namespace Aras.Client.Controls.error_list {

    using System;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the error list: table "error_flat" with the string columns type, property, code,
    /// expected and current. A row's getter throws StrongTypingException when its value is DBNull.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class error_list_flat : DataSet {

        private error_flatDataTable tableerror_flat;

        public error_list_flat() {
            this.DataSetName = "error_list_flat";
            this.tableerror_flat = new error_flatDataTable();
            this.Tables.Add(this.tableerror_flat);
        }

        public error_flatDataTable error_flat {
            get {
                return this.tableerror_flat;
            }
        }

        public partial class error_flatDataTable : DataTable {

            public error_flatDataTable() : base("error_flat") {
                // This order fixes the column positions, so a five-string ItemArray fills type,
                // property, code, expected and current in turn.
                foreach (string name in new string[] { "type", "property", "code", "expected", "current" }) {
                    this.Columns.Add(name, typeof(string));
                }
            }

            protected override Type GetRowType() {
                return typeof(error_flatRow);
            }

            /// <summary>
            /// DataTable.NewRow builds its rows here; without this override they would be plain
            /// DataRow and casts to error_flatRow would fail.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new error_flatRow(builder);
            }
        }

        public partial class error_flatRow : DataRow {

            internal error_flatRow(DataRowBuilder rb) : base(rb) {
            }

            /// <summary>
            /// An unset column holds DBNull, so the string cast throws InvalidCastException, which
            /// is rethrown as StrongTypingException naming the column.
            /// </summary>
            private string Get(string column) {
                try {
                    return (string)this[column];
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("The value for column '" + column + "' in table 'error_flat' is DBNull.", e);
                }
            }

            public string type {
                get { return this.Get("type"); }
            }

            public string property {
                get { return this.Get("property"); }
            }

            public string code {
                get { return this.Get("code"); }
            }

            public string expected {
                get { return this.Get("expected"); }
            }

            public string current {
                get { return this.Get("current"); }
            }
        }
    }
}
