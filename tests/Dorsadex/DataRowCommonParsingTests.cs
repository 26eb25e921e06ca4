/*
 * Checks the common cell readers on data rows, using TestRow. They cover IDs, invariant-culture
 * numbers, booleans, lists, references through a lookup dictionary, mappings and colours. The
 * tests also show how blank or missing cells read under each reader. Any unreadable or empty
 * required value raises ParseException, whose message carries the row's error context for the
 * column. Row builds a row with a padded ID plus one chosen column.
 */
using System;
using System.Collections.Generic;
using Dorsadex;
using Dorsadex.Exceptions;
using Xunit;

namespace Tests.Dorsadex
{
    public class DataRowCommonParsingTests
    {
        /// <summary>
        /// Kinds maps keys to the values that references resolve to. "gas" reads as "Gas".
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Kinds = new Dictionary<string, string> { ["rock"] = "Rock", ["gas"] = "Gas" };

        /// <summary>
        /// The ID is padded with spaces so that ID() can be shown to trim it.
        /// </summary>
        private static TestRow Row(string column, string value) => new TestRow(("ID", " ore "), (column, value));

        [Fact]
        public void ValuesAreReadWithTheInvariantCulture()
        {
            Assert.Equal("ore", Row("X", "").ID());
            Assert.Equal(0.5f, Row("X", "0.5").Float("X"));
            // "3.0" reads as the int 3, while "2.5" fails in the theory below, so only
            // whole-valued decimals are accepted.
            Assert.Equal(3, Row("X", "3.0").Int("X"));
            Assert.True(Row("X", "TRUE").Bool("X"));
            // A null cell reads as false rather than raising an error.
            Assert.False(Row("X", null).Bool("X"));
            // Entries are trimmed and blank entries dropped: " a, ,b " gives a and b.
            Assert.Equal(new[] { "a", "b" }, Row("X", " a, ,b ").CommaSeparatedStrings("X"));
            // Resolved references keep the cell's order: "gas, rock" gives Gas, then Rock.
            Assert.Equal(new[] { "Gas", "Rock" }, Row("X", "gas, rock").RefList("X", Kinds));
            // Each line splits at its first colon only, so "a: b: c" maps a to "b: c", and the
            // blank line is no error.
            Assert.Equal("b: c", Row("X", "a: b: c\n\n d : e").Mapping("X")["a"]);
            // "#FF0000" reads as opaque red (1, 0, 0, 1).
            Assert.Equal(new UnityEngine.Color(1f, 0f, 0f, 1f), Row("X", "#FF0000").Color("X"));
        }

        [Fact]
        public void EmptyCellsReadAsEmptyOrNullAsEachReaderSays()
        {
            // A single space shows each reader's rule for blanks. String returns it unchanged,
            // StringWithNull gives null, SafeString of a missing column gives null, an optional
            // Ref gives null, and IsNumber is false.
            var row = Row("X", " ");
            Assert.Equal(" ", row.String("X"));
            Assert.Null(row.StringWithNull("X"));
            Assert.Null(row.SafeString("Missing"));
            Assert.Null(row.Ref("X", Kinds, false));
            Assert.False(row.IsNumber("X"));
        }

        [Theory]
        [InlineData("Float", "many")]
        [InlineData("Int", "2.5")]
        [InlineData("Bool", "perhaps")]
        [InlineData("Color", "#12")]
        [InlineData("Mapping", "no colon")]
        [InlineData("Ref", "ice")]
        [InlineData("RefList", "rock, ice")]
        public void UnreadableCellRaisesParseExceptionNamingTheColumn(string reader, string cell)
        {
            var row = Row("X", cell);
            // Maps the reader name to the call under test; any other name falls to RefList.
            Action read = reader switch
            {
                "Float" => () => row.Float("X"),
                "Int" => () => row.Int("X"),
                "Bool" => () => row.Bool("X"),
                "Color" => () => row.Color("X"),
                "Mapping" => () => row.Mapping("X"),
                "Ref" => () => row.Ref("X", Kinds, false),
                _ => () => row.RefList("X", Kinds),
            };

            var error = Assert.Throws<ParseException>(read);
            // "column 'X'" comes from TestRow's ErrorContext, so the message must include that
            // context.
            Assert.Contains("column 'X'", error.Message);
        }

        [Fact]
        public void MissingColumnRaisesParseException()
        {
            // String on a missing column raises an error, unlike SafeString above.
            Assert.Throws<ParseException>(() => Row("X", "1").String("Y"));
        }

        [Fact]
        public void EmptyRequiredValuesRaiseParseException()
        {
            // An ID made only of spaces counts as empty.
            Assert.Throws<ParseException>(() => new TestRow(("ID", " ")).ID());
            Assert.Throws<ParseException>(() => Row("X", "").Float("X"));
            // A required Ref rejects an empty cell, whereas the optional one above returned null.
            Assert.Throws<ParseException>(() => Row("X", "").Ref("X", Kinds, true));
        }

        [Fact]
        public void ParserErrorsComeBackWrappedWithTheCell()
        {
            // The iterator throws only once enumeration passes its first item. The error can only
            // arrive wrapped if ParseWith enumerates the result inside its own error handling.
            IEnumerable<int> Parser(string text)
            {
                yield return 1;
                throw new FormatException("bad effect");
            }

            var error = Assert.Throws<ParseException>(() => Row("Effects", "x").ParseWith("Effects", Parser));
            Assert.IsType<FormatException>(error.InnerException);
            // The message is the row's error context, then ": ", then the inner message.
            Assert.Equal("test row, column 'Effects': bad effect", error.Message);
        }
    }
}
