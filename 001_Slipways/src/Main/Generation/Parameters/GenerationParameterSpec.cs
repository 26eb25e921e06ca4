/*
 * Serializable pair of strings that ToParameter turns into a resolved GenerationParameter.
 */
using System;

namespace Slipways.Main.Generation.Parameters
{
	[Serializable]
	public class GenerationParameterSpec
	{
		public string name;
		public string value;
		
		public GenerationParameter ToParameter()
		{
			return new GenerationParameter(name, value);
		}
	}
}
