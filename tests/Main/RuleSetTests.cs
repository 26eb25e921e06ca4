/*
 * Checks how RuleSet reads a sheet row's Rules cell against a script scope and binds the rules it
 * finds to the delegate fields of an access object. Scripting defines a function double and a
 * WidgetRules instance named Widget; the "*" line draws the latter in through the row ID "widget".
 * Parse errors show up while the cell is read or while fields are bound.
 */
using System;
using Dorsadex.Exceptions;
using Slipways.General.GameData.Files;
using Slipways.Main.Rules;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Tests.Dorsadex;
using Xunit;

namespace Tests.Main
{
    public class RuleSetTests
    {
        /// <summary>
        /// Fields are matched to snake_case rule keys: doubleIt is filled by double_it.
        /// </summary>
        public class Access
        {
            public Func<int, int> doubleIt;
            public Func<int, int> triple;
            /// <summary>
            /// Optional, so it stays null when no rule supplies it instead of failing.
            /// </summary>
            [OptionalRule] public Func<int, int> halve;
        }

        public class Mandatory
        {
            /// <summary>
            /// Mandatory and never supplied, so binding it fails.
            /// </summary>
            public Func<int, int> missing;
        }

        private static ScriptingService Scripting()
        {
            var scripting = new ScriptingService((IFileResolver) null);
            scripting.Engine.Execute(
                "def double(x): return x * 2\n" +
                "class WidgetRules:\n" +
                "    def triple(self, x): return x * 3\n" +
                "Widget = WidgetRules()\n", scripting.Scope);
            return scripting;
        }

        private static RuleSet Cell(ScriptingService scripting, string rules) =>
            RuleSet.FromSpreadsheetCell(scripting, new TestRow(("ID", "widget"), ("Rules", rules)), "Rules");

        [Fact]
        public void ExpressionLinesAndTheClassNamedAfterTheIdSupplyRules()
        {
            // "double_it: double" binds one key to an expression, and "*" brings in Widget's
            // methods, which fills triple: 4 gives 8 and 12.
            var access = Cell(Scripting(), "double_it: double\n*").SetupAccess(new Access());

            Assert.Equal(8, access.doubleIt(4));
            Assert.Equal(12, access.triple(4));
            Assert.Null(access.halve);
        }

        [Fact]
        public void MissingMandatoryRuleIsAParseError()
        {
            var rules = Cell(Scripting(), "double_it: double");

            Assert.Throws<ParseException>(() => rules.SetupAccess(new Mandatory()));
        }

        [Fact]
        public void LineWithoutKeyOrWithUnknownRuleIsAParseError()
        {
            var scripting = Scripting();

            // A line without a "key:" part and an expression naming an undefined function both
            // fail while the cell is read, before any binding.
            Assert.Throws<ParseException>(() => Cell(scripting, "double"));
            Assert.Throws<ParseException>(() => Cell(scripting, "double_it: quadruple"));
        }
    }
}
