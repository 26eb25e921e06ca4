/*
 * Reads a row's column as script source, runs it through the scripting service and returns the
 * supplied access object bound to the result; a null cell returns null without running anything.
 */
using Slipways.Main.Scripts;
using Dorsadex;

namespace Slipways.General.GameData
{
	public static class ColumnTypes
	{
		public static T Script<T>(this IDataRow row, string column, ScriptingService scripting, T scriptAccess)
			where T : class
		{
			var scriptMaybeNull = row.StringWithNull(column);
			if (scriptMaybeNull == null)
			{
				return null;
			}
			
			var scriptResult = scripting.RunCommand(scriptMaybeNull);
			
			return scripting.SetupMethodAccess(scriptAccess, scriptResult);
		}
	}
}
