/*
 * Builds a set of named rules for one game object from a spreadsheet cell and hands them out as
 * wrapped delegates. A rule comes from one of three sources, checked in order: an expression line
 * in the cell, a method on a script object named by a 'from' line, or a RuleSet passed as
 * defaults, which is searched recursively. SetupAccess fills an access object's public fields by
 * reflection. Each field gets either one rule looked up by its name or a list of every rule
 * sharing a prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Slipways.General.Strings;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Main.Scripts.Attributes;

namespace Slipways.Main.Rules
{
	public class RuleSet
	{
		private ScriptingService _scripting;
		/// <summary>
		/// Maps rule keys to the expressions resolved from the cell. They are turned into delegates
		/// only when a rule is requested.
		/// </summary>
		private Dictionary<string, object> _ruleDict;
		/// <summary>
		/// Script object from the 'from' line, or null when the cell has none. A later 'from' line
		/// replaces an earlier one.
		/// </summary>
		private object _rulePyObj;
		private RuleSet _defaults;

		private RuleSet(ScriptingService scripting, Dictionary<string, object> ruleDict, object ruleObj,
			RuleSet defaults = null)
		{
			_scripting = scripting;
			_ruleDict = ruleDict;
			_rulePyObj = ruleObj;
			_defaults = defaults;
		}

		public static RuleSet Empty()
		{
			// No scripting service is needed here. With an empty map, no script object and no
			// defaults, every lookup returns null.
			return new RuleSet(null, new Dictionary<string, object>(), null);
		}
		
		public static RuleSet FromSpreadsheetCell(ScriptingService scripting, Dorsadex.IDataRow row, string column, RuleSet defaults = null)
		{
			try
			{
				return FromSpreadsheetCell(scripting, Dorsadex.DataRowCommonParsing.ID(row), Dorsadex.DataRowCommonParsing.String(row, column), defaults);
			}
			catch (Exception e)
			{
				// Any parse failure is rethrown with the row and column attached, so the bad cell
				// can be found.
				throw Dorsadex.Exceptions.ParseException.WrapWithContext(e, row, column);
			}
		}

		private static RuleSet FromSpreadsheetCell(ScriptingService scripting, string objectId, string cellContents, RuleSet defaults = null)
		{
			var ruleDict = new Dictionary<string, object>();
			object rulePyObj = null;

			if (!string.IsNullOrEmpty(cellContents))
			{

				var lines = cellContents.Split('\n');
				foreach (var lineAnyWhitespace in lines)
				{
					var line = lineAnyWhitespace.Trim();
					if (line == "") continue;
					if (line == "*")
					{
						// Class/instance of the same name as the object's ID.
						line = "from: *";
					}

					// Splitting on every colon means a rule value may not contain one itself. For
					// example, 'a: b: c' has three parts and is rejected.
					var keyValue = line.Split(':');

					if (keyValue.Length != 2)
					{
						throw new InvalidDataException("Ruleset data must follow the 'key: rule' format on each line.");
					}

					var key = keyValue[0].Trim();
					var value = keyValue[1].Trim();

					if (key == "from")
					{
						string scriptClass = value;
						if (scriptClass == "*")
						{
							// Substitute the * for a convention for this object's rule definition,
							// which is the object's ID or key in UpperCamelFormat.
							scriptClass = IdentifierStyles.ToUpperCamel(objectId);
						}
						// The class name is run as a command, and its result is kept as the object
						// whose methods supply rules.
						rulePyObj = scripting.RunCommand(scriptClass);
						if (rulePyObj == null)
						{
							throw new InvalidDataException($"Object '{objectId}' wants to use a class for rules, but"
							                               + $" there is no '{scriptClass}' class defined.");
						}
					}
					else
					{
						try
						{
							var ruleObj = scripting.ResolveRuleExpression<object>(value);
							// A repeated key overwrites the earlier line, so the last definition
							// wins.
							ruleDict[key] = ruleObj;
						}
						catch (KeyNotFoundException)
						{
							throw new InvalidDataException($"Ruleset specifies '{key}: {value}', but no such rule"
							                               + $" is defined in scripts.");
						}
					}
				}
			}
			
			return new RuleSet(scripting, ruleDict, rulePyObj, defaults);
		}

		public object ResolveRule(string ruleName, Type fieldType)
		{
			object ruleContents = null;
			// An expression for the name hides any method of the same name on the script object.
			// Only a null result falls through to the defaults.
			if (_ruleDict.ContainsKey(ruleName))
			{
				// If an expression is defined for this rule, 
				ruleContents = _scripting.ResolveToDelegate(_ruleDict[ruleName], fieldType);
			} 
			else if (_rulePyObj != null)
			{
				ruleContents = _scripting.GetMethodOf(_rulePyObj, ruleName, fieldType);
			}

			// There wasn't explicit rule, but we might have inherited similar method(s).
			if (ruleContents == null && _defaults != null)
			{
				ruleContents = _defaults.ResolveRule(ruleName, fieldType);
			}
			return ruleContents;
		}
		
		/// <summary>
		/// Populates a struct or list of rules for inclusion into Args or
		/// other places where a list of rules is expected.
		/// </summary>
		public TAccess SetupAccess<TAccess>(TAccess accessObject)
		{
			var fields = typeof(TAccess).GetFields(BindingFlags.Instance | BindingFlags.Public);

			foreach (var field in fields)
			{
				// List fields are recognised by type name alone and filled from RulesPrefixed. A
				// missing prefix attribute gives an empty prefix, which matches every rule.
				if (field.FieldType.Name.StartsWith("List"))
				{
					// A list of all rules with the given prefix.
					var prefix = field.GetCustomAttribute<RuleListAttribute>()?.Prefix ?? "";
					var ruleType = field.FieldType.GenericTypeArguments[0];

					field.SetValue(accessObject, ListOfRulesPrefixed(prefix, ruleType));
				} 
				else
				{
					// Single rule field.
					var fieldType = field.FieldType;
					
					var ruleName = IdentifierStyles.ToSnake(field.Name);
					
					var ruleContents = ResolveRule(ruleName, fieldType);
					
					if (ruleContents == null)
					{
						// A missing optional rule leaves the field untouched rather than setting
						// it to null.
						if (field.GetCustomAttribute<OptionalRuleAttribute>() == null)
						{
							throw new Dorsadex.Exceptions.ParseException($"Rule '{ruleName}' is mandatory.");
						}
					}
					else
					{
						// Wrap it and give it to the access object that models access to certain methods.
						field.SetValue(accessObject, WrapRule(ruleContents, fieldType));
					}
				}
			}

			return accessObject;
		}

		private object ListOfRulesPrefixed(string prefix, Type ruleType)
		{
			// A List of the rule type is built by reflection so that it matches the field's
			// generic type when assigned.
			var list = (System.Collections.IList)Activator.CreateInstance(
				typeof(List<>).MakeGenericType(ruleType));
			
			foreach (var rule in RulesPrefixed(prefix, ruleType))
			{
				list.Add(rule.Value);
			}

			return list;
		}

		private IReadOnlyDictionary<string, object> RulesPrefixed(string prefix, Type ruleType)
		{
			var result = new Dictionary<string, object>();

			// Defaults first because they'd be overwritten by any local rules.
			if (_defaults != null)
			{
				foreach (var defaultRule in _defaults.RulesPrefixed(prefix, ruleType))
				{
					// Default values arrive already wrapped by the recursive call, so they are
					// stored as they are.
					result[defaultRule.Key] = defaultRule.Value;
				}
			}
			
			// Python rules next.
			if (_rulePyObj != null)
			{
				foreach (var pyRule in _scripting.GetMethodsWithPrefix(_rulePyObj, prefix, ruleType))
				{
					result[pyRule.Key] = WrapRule(pyRule.Value, ruleType);
				}
			}
			
			// Then rules defined by expressions.
			foreach (var definedRule in _ruleDict)
			{
				if (definedRule.Key.StartsWith(prefix))
				{
					object ruleDelegate = _scripting.ResolveToDelegate(definedRule.Value, ruleType);
					object ruleValue = WrapRule(ruleDelegate, ruleType);
					result[definedRule.Key] = ruleValue;
				}
			}

			return result;
		}

		private object WrapRule(object ruleObject, Type delegateType)
		{
			return RuleWrapping.WrapUnknownRule(_scripting, ruleObject, delegateType);
		}
	}
}
