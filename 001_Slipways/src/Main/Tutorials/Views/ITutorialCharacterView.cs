using Meve.Worlds.Events;
using Meve.Worlds.Views;

namespace Slipways.Main.Tutorials.Views
{
	/// <summary>
	/// Any character that appears as part of the tutorial
	/// </summary>
	public interface ITutorialCharacterView : IView
	{
		/// <summary>
		/// Pose the character in a particular way
		/// </summary>
		/// <param name="pose">the name of the pose to use</param>
		void Pose(string pose);
	}
}
