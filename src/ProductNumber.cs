/*
 * Fills Windows Forms combo boxes with fixed code and name choices. Each of the four static
 * methods tells the box to show the NM column and report the CD column, builds a two-column
 * DataTable, adds hard-coded rows in display order and binds the table as the data source. The
 * methods share no state, and each call builds a fresh table, so calling one again replaces the
 * box's list. Callers read the chosen code through SelectedValue.
 */
using System.Data;
using System.Windows.Forms;

namespace SwingLibrary
{
    public class ProductNumber
    {
        /// <summary>
        /// Model entries pair a two-character CD with a longer NM label, so choosing the third
        /// entry yields SelectedValue "B2".
        /// </summary>
        public static void GetModelList(ComboBox cbox)
        {
            // Member names are set before DataSource so the columns are known when the table is
            // bound, and both must match the column names added below.
            cbox.ValueMember = "CD";
            cbox.DisplayMember = "NM";

            DataTable cateTable = new DataTable();

            // Columns added by name alone get the string type, so every CD value is a string even
            // where it looks numeric.
            cateTable.Columns.Add("CD");
            cateTable.Columns.Add("NM");

            // NewRow only shapes a row to the table's columns; the row joins the table only when
            // it is inserted.
            DataRow newRow = cateTable.NewRow();

            newRow["CD"] = "U2";
            newRow["NM"] = "U2(NL-RM2000)";

            // Each insert index equals the current row count, so InsertAt acts as an append and
            // the box lists rows in the order written here.
            cateTable.Rows.InsertAt(newRow,0);

            newRow = cateTable.NewRow();

            newRow["CD"] = "B1";
            newRow["NM"] = "B1(NL-RM2000)+1D";

            cateTable.Rows.InsertAt(newRow, 1);

            newRow = cateTable.NewRow();

            newRow["CD"] = "B2";
            newRow["NM"] = "B2(NL-RM2000)+2D";

            cateTable.Rows.InsertAt(newRow, 2);

            newRow = cateTable.NewRow();

            newRow["CD"] = "A0";
            newRow["NM"] = "A0(RS-500IB)";

            cateTable.Rows.InsertAt(newRow, 3);

            newRow = cateTable.NewRow();

            newRow["CD"] = "A1";
            newRow["NM"] = "A1(RS-500IB)+1D";

            cateTable.Rows.InsertAt(newRow, 4);

            newRow = cateTable.NewRow();

            newRow["CD"] = "A2";
            newRow["NM"] = "A2(RS-500IB)+2D";

            cateTable.Rows.InsertAt(newRow, 5);

            // The table is bound only after all rows are in, so the box receives the finished list
            // in one step.
            cbox.DataSource = cateTable;
        }

        public static void GetCountryList(ComboBox cbox)
        {
            cbox.ValueMember = "CD";
            cbox.DisplayMember = "NM";

            DataTable cateTable = new System.Data.DataTable();

            cateTable.Columns.Add("CD");
            cateTable.Columns.Add("NM");

            DataRow newRow = cateTable.NewRow();

            newRow["CD"] = "KC";
            newRow["NM"] = "KOREA";

            cateTable.Rows.InsertAt(newRow, 0);

            newRow = cateTable.NewRow();

            newRow["CD"] = "FC";
            newRow["NM"] = "FCC";

            cateTable.Rows.InsertAt(newRow, 1);

            newRow = cateTable.NewRow();

            newRow["CD"] = "CE";
            newRow["NM"] = "EUROPE";

            cateTable.Rows.InsertAt(newRow, 2);

            newRow = cateTable.NewRow();

            newRow["CD"] = "SR";
            newRow["NM"] = "CHINA";

            cateTable.Rows.InsertAt(newRow, 3);

            newRow = cateTable.NewRow();

            newRow["CD"] = "ID";
            newRow["NM"] = "SINGAPORE";

            cateTable.Rows.InsertAt(newRow, 4);

            newRow = cateTable.NewRow();

            newRow["CD"] = "JP";
            newRow["NM"] = "JAPAN";

            cateTable.Rows.InsertAt(newRow, 5);

            cbox.DataSource = cateTable;
        }

        /// <summary>
        /// Years are coded by one letter each, from A for 2014 through E for 2018, so choosing 2016
        /// gives SelectedValue "C".
        /// </summary>
        public static void GetYearList(ComboBox cbox)
        {
            cbox.ValueMember = "CD";
            cbox.DisplayMember = "NM";

            DataTable cateTable = new System.Data.DataTable();

            cateTable.Columns.Add("CD");
            cateTable.Columns.Add("NM");

            DataRow newRow = cateTable.NewRow();

            newRow["CD"] = "A";
            newRow["NM"] = "2014";

            cateTable.Rows.InsertAt(newRow, 0);

            newRow = cateTable.NewRow();

            newRow["CD"] = "B";
            newRow["NM"] = "2015";

            cateTable.Rows.InsertAt(newRow, 1);

            newRow = cateTable.NewRow();

            newRow["CD"] = "C";
            newRow["NM"] = "2016";

            cateTable.Rows.InsertAt(newRow, 2);

            newRow = cateTable.NewRow();

            newRow["CD"] = "D";
            newRow["NM"] = "2017";

            cateTable.Rows.InsertAt(newRow, 3);

            newRow = cateTable.NewRow();

            newRow["CD"] = "E";
            newRow["NM"] = "2018";

            cateTable.Rows.InsertAt(newRow, 4);

            cbox.DataSource = cateTable;
        }
        public static void GetCustomerList(ComboBox cbox)
        {
            cbox.ValueMember = "CD";
            cbox.DisplayMember = "NM";

            DataTable cateTable = new System.Data.DataTable();

            cateTable.Columns.Add("CD");
            cateTable.Columns.Add("NM");

            DataRow newRow = cateTable.NewRow();

            // Customer codes are the strings "0" to "3", not integers, so a caller comparing
            // SelectedValue must compare strings.
            newRow["CD"] = "0";
            newRow["NM"] = "일반용";

            cateTable.Rows.InsertAt(newRow, 0);

            newRow = cateTable.NewRow();

            newRow["CD"] = "1";
            newRow["NM"] = "NORTHBAY(미국)";

            cateTable.Rows.InsertAt(newRow, 1);

            newRow = cateTable.NewRow();

            newRow["CD"] = "2";
            newRow["NM"] = "검찰청";

            cateTable.Rows.InsertAt(newRow, 2);

            newRow = cateTable.NewRow();

            newRow["CD"] = "3";
            newRow["NM"] = "조달청";

            cateTable.Rows.InsertAt(newRow, 3);

            cbox.DataSource = cateTable;
        }
    }
}
