/*
 * Builds the database object with test settings and no connection, passes JSON filters to
 * TestFilterStructure, and matches the SQL text it returns. Parameter names end in eight random
 * word characters, so the checks use patterns instead of fixed text.
 */
using System.IO;
using System.Text.RegularExpressions;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The web grid's JSON filter of the requests (Demandes) turned into a parameterised WHERE clause, no server needed.</summary>
    public class DemandesFilterTests
    {
        private static BraraLinLocalDatabase database()
        {
            // typeDB 2 and a log file in the system temp folder; the server and database names are
            // only passed along.
            masterTVTClass tvt = new masterTVTClass { typeDB = 2, debugFile = Path.Combine(Path.GetTempPath(), "quavizo-tests.log") };
            return new BraraLinLocalDatabase(tvt, "127.0.0.1", "BraraLin");
        }

        [Fact]
        public void A_pair_of_filters_becomes_two_parameterised_conditions()
        {
            string sql = database().TestFilterStructure("[[\"Status\",\"=\",2],\"and\",[\"Title\",\"contains\",\"50%\"]]");
            // = stays =, contains becomes LIKE, and 50% reaches the SQL only as a parameter, not
            // as text.
            Assert.Matches(new Regex(@"^\(\[Demandes\]\.\[Status\] = @param_\w{8}\) AND \(\[Demandes\]\.\[Title\] LIKE @param_\w{8}\)$"), sql);
        }

        [Fact]
        public void Unknown_columns_are_dropped_and_the_dates_of_the_newer_schema_are_kept()
        {
            // The unknown column drops its whole condition together with the or that joins it,
            // leaving the nested group in its own parentheses. isblank becomes IS NULL or trimmed
            // empty, and between takes two parameters.
            string sql = database().TestFilterStructure("[[\"Title; DROP TABLE Demandes\",\"=\",1],\"or\",[[\"EndDate\",\"isblank\",null],\"and\",[\"StartDate\",\"between\",[\"2024-01-01\",\"2024-12-31\"]]]]");
            Assert.Matches(new Regex(@"^\(\(\(\[Demandes\]\.\[EndDate\] IS NULL OR LTRIM\(RTRIM\(\[Demandes\]\.\[EndDate\]\)\) = ''\)\) AND \(\[Demandes\]\.\[StartDate\] BETWEEN @param_\w{8} AND @param_\w{8}\)\)$"), sql);
        }

        [Fact]
        public void A_flat_filter_or_an_unknown_operator_gives_nothing()
        {
            // A single condition not wrapped in an outer array gives null; the unknown operators
            // like and in drop both conditions and give an empty string.
            Assert.Null(database().TestFilterStructure("[\"Status\",\"=\",2]"));
            Assert.Equal("", database().TestFilterStructure("[[\"Status\",\"like\",2],\"and\",[\"Title\",\"in\",[]]]"));
        }
    }
}
