/*
 * Exercises cSQLHelper against a live database built from the schema below. xUnit creates a new
 * instance for every test, so each test gets a fresh helper and starts from an emptied Items
 * table. The tests cover plain text queries, scalars, row-count commands and stored procedures,
 * including return codes, output fields, background runs and how errors are reported through
 * getLastErr and LastError.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using DALHelper;
using Xunit;

namespace Tests
{
    public class cSQLHelperTests
    {
        /// <summary>
        /// The script's batches are separated by GO lines. AddItem returns twice its qty as the
        /// procedure's return code, so qty 3 gives 6. SaveItem inserts only when qty is positive
        /// and always selects one row of Result, ErrorMessage and Saved.
        /// </summary>
        const string Schema = @"create table Items (itemcode nvarchar(20), qty int)
GO
create procedure AddItem @code nvarchar(20), @qty int as insert into Items (itemcode, qty) values (@code, @qty); return @qty * 2
GO
create procedure ItemsFrom @qty int as select itemcode, qty from Items where qty >= @qty order by qty
GO
create procedure SaveItem @code nvarchar(20), @qty int as
insert into Items (itemcode, qty) select @code, @qty where @qty > 0;
select case when @qty > 0 then 1 else 0 end as Result, case when @qty > 0 then '' else 'qty must be positive' end as ErrorMessage, @qty as Saved
GO";
        cSQLHelper helper = new cSQLHelper(Db.Build("DALTests", Schema));

        public cSQLHelperTests()
        {
            // Counts asserted later, such as 6 rows or 1 row, are exact only because every test
            // begins with an empty table.
            helper.executeCommand("delete from Items");
        }

        static List<SqlParameter> Item(string code, int qty)
        {
            return new List<SqlParameter> { new SqlParameter("@code", code), new SqlParameter("@qty", qty) };
        }

        static SqlParameter Ret()
        {
            // Attaching this ReturnValue parameter is what makes executeProcedure yield the
            // procedure's return code instead of 1.
            return new SqlParameter("@ret", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
        }

        [Fact]
        public void executeQuery_fills_a_table_from_text_an_array_or_a_list()
        {
            helper.executeCommand("insert into Items values ('a', 1), ('b', 2)");
            // ItemArray keeps column order, so the first row sorted by qty is itemcode "a"
            // followed by qty 1.
            Assert.Equal(new object[] { "a", 1 }, helper.executeQuery("select * from Items order by qty").Rows[0].ItemArray);
            Assert.Equal("b", helper.executeQuery("select itemcode from Items where qty = @qty", new[] { new SqlParameter("@qty", 2) }).Rows[0][0]);
            Assert.Single(helper.executeQuery("select * from Items where itemcode = @code", Item("a", 0)).Rows);
        }

        [Fact]
        public void executeScalar_gives_the_first_value()
        {
            helper.executeCommand("insert into Items values ('a', 7)");
            Assert.Equal(7, helper.executeScalar("select qty from Items"));
        }

        [Fact]
        public void executeCommand_counts_the_rows_it_changes()
        {
            Assert.Equal(1, helper.executeCommand("insert into Items values ('a', 1)"));
            Assert.Equal(1, helper.executeCommand("insert into Items values (@code, @qty)", Item("b", 2).ToArray()));
            Assert.Equal(1, helper.executeCommand("insert into Items values (@code, @qty)", Item("c", 3)));
            // The three earlier inserts leave three rows, and the update touches all of them, so
            // the count is 3.
            Assert.Equal(3, helper.executeCommand("update Items set qty = qty + 1"));
        }

        [Fact]
        public void executeProcedure_gives_rows_or_the_return_code()
        {
            // Without a ReturnValue parameter the helper reports 1 for a successful run, whether
            // the parameters come as an array or a list.
            Assert.Equal(1, helper.executeProcedure("AddItem", Item("a", 1).ToArray()));
            Assert.Equal(1, helper.executeProcedure("AddItem", Item("b", 2)));
            List<SqlParameter> prs = Item("c", 3);
            prs.Add(Ret());
            Assert.Equal(6, helper.executeProcedure("AddItem", prs));
            prs = Item("d", 4);
            prs.Add(Ret());
            // prs[2] is the ReturnValue parameter added on the line before, so 4 doubled gives 8.
            Assert.Equal(8, helper.executeProcedure("AddItem", prs, prs[2]));
            Assert.Equal(10, helper.executeProcedure("AddItem", Item("e", 5).ToArray(), Ret()));
            prs = Item("f", 6);
            prs.Add(Ret());
            // getValueProcedure is expected to return a decimal, so 6 doubled is compared as 12m
            // rather than as an int.
            Assert.Equal(12m, helper.getValueProcedure("AddItem", prs));
            Assert.Equal(6, helper.executeScalar("select count(*) from Items"));
        }

        [Fact]
        public void a_failing_procedure_gives_0_and_the_error()
        {
            Assert.Equal(0, helper.executeProcedure("NoSuchProc", Item("a", 1)));
            Assert.Contains("NoSuchProc", helper.getLastErr());
            // AddItem needs @code and @qty, so calling it with no parameters fails, and the
            // return-code overload reports that failure as 0.
            Assert.Equal(0, helper.executeProcedure("AddItem", new SqlParameter[0], Ret()));
        }

        [Fact]
        public void executeProcedure_with_an_output_field_reads_Result_then_the_field()
        {
            object saved;
            Assert.True(helper.executeProcedure("SaveItem", Item("a", 3), "Saved", out saved));
            Assert.Equal(3, saved);
            // With qty 0, SaveItem selects Result 0, so the call returns false. Saved still comes
            // back as 0, and no row is inserted, which keeps the count at 1.
            Assert.False(helper.executeProcedure("SaveItem", Item("b", 0), "Saved", out saved));
            Assert.Equal(0, saved);
            Assert.Equal(1, helper.executeScalar("select count(*) from Items"));
        }

        [Fact]
        public void procedures_that_return_rows()
        {
            helper.executeCommand("insert into Items values ('a', 1), ('b', 2), ('c', 3)");
            List<SqlParameter> From(int qty) { return new List<SqlParameter> { new SqlParameter("@qty", qty) }; }
            Assert.Equal(2, helper.executeTableProcedure("ItemsFrom", From(2)).Rows.Count);
            Assert.Equal("c", helper.executeReportProcedure("ItemsFrom", From(3)).Rows[0]["itemcode"]);
            // Even though ItemsFrom returns three rows here, executeQauryProcedure is expected to
            // return 0 and leave LastError null.
            Assert.Equal(0, helper.executeQauryProcedure("ItemsFrom", From(1)));
            Assert.Null(helper.LastError);
        }

        [Fact]
        public void executeProcedureLong_and_executeProcedureAsync_run_the_procedure()
        {
            helper.executeProcedureLong("AddItem", Item("a", 1));
            Assert.Equal(1, helper.executeScalar("select count(*) from Items"));
            helper.executeProcedureAsync("AddItem", Item("b", 2));
            // The call runs in the background, so the test polls for up to 50 × 100 ms, about five
            // seconds, until the second row appears.
            for (int i = 0; i < 50 && (int)helper.executeScalar("select count(*) from Items") < 2; i++) Thread.Sleep(100);
            Assert.Equal(2, helper.executeScalar("select count(*) from Items where itemcode in ('a', 'b')"));
            helper.executeProcedureAsync("NoSuchProc", Item("c", 3));
            // A failure in a background run is seen only through LastError, so the test polls that
            // instead.
            for (int i = 0; i < 50 && helper.LastError == null; i++) Thread.Sleep(100);
            Assert.Contains("NoSuchProc", helper.LastError);
        }

        [Fact]
        public void Test_and_the_last_error()
        {
            Assert.True(helper.Test());
            Assert.Null(helper.getLastErr());
            // A failing query returns an empty table rather than throwing, and the error text is
            // kept for getLastErr.
            Assert.Empty(helper.executeQuery("select * from NoSuchTable").Rows);
            Assert.Contains("NoSuchTable", helper.getLastErr());
            DBCreator.DBL.database wrong = Db.Settings("DALTests");
            wrong.password = "wrong";
            cSQLHelper refused = new cSQLHelper(wrong);
            Assert.False(refused.Test());
            Assert.Contains("Login failed", refused.LastError);
        }

        [Fact]
        public void without_IDataBase_the_config_keys_give_the_connection()
        {
            cSQLHelper fromConfig = new cSQLHelper();
            Assert.Equal(1, fromConfig.executeCommand("insert into Items values ('a', 1)"));
            Assert.Equal(1, helper.executeScalar("select count(*) from Items"));
        }
    }
}
