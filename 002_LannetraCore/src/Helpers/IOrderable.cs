using System;
namespace Lannetra.Core.Helpers
{
	/// <summary>
	/// Helpful interface for classes that needs to be reorderded.
	/// </summary>
	public interface IOrderable
	{
		/// <summary>
		/// Triggered when the position of an item changed.
		/// </summary>
		event EventHandler OrderChanged;

		/// <summary>
		/// Change the order of the items.
		/// </summary>
		/// <param name="oldIndex">The index of the item that changed</param>
		/// <param name="newIndex">The wanted index</param>
		void ChangeOrdinal(int oldIndex, int newIndex);
	}
}
