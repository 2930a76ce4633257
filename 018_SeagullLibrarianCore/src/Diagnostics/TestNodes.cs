using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Diagnostics;
using System.Collections.Generic;

namespace Seagull.Librarian.Core.Diagnostics
{
	/// <summary>
	/// Checks the structural rules over every non-directory node; each rule runs separately so each
	/// failure is reported alone.
	/// </summary>
	internal class TestNodes : BatchTest
	{
		protected override void OnRun()
		{
			FileNodeEntity entity = GenericEntity<FileNodeEntity>.Create(_cn);
			entity.IsDirectory = false;
			// Loads every file node at once, so memory use grows with the vault size.
			List<FileNodeEntity> files = entity.FindAll("IsDirectory");

			foreach (FileNodeEntity file in files)
			{
				// A file node can't have children.
				FileNodeIsChildless isChildless = new FileNodeIsChildless(file);
				RunTest(isChildless);

				// A file node has a corresponding item iff it is visible.
				FileNodeHasItemIffVisible hasItemIffVisible = new FileNodeHasItemIffVisible(file);
				RunTest(hasItemIffVisible);

				// A file node must not be locked if it is deleted.
				FileNodeUnlockedIfDeleted unlockedIfDeleted = new FileNodeUnlockedIfDeleted(file);
				RunTest(unlockedIfDeleted);

				// A file node must not be locked if it is hidden (not visible).
				FileNodeUnlockedIfHidden unlockedIfHidden = new FileNodeUnlockedIfHidden(file);
				RunTest(unlockedIfHidden);

				// A file node must be visible or not deleted.
				FileNodeVisibleOrNotDeleted visibleOrNotDeleted = new FileNodeVisibleOrNotDeleted(file);
				RunTest(visibleOrNotDeleted);
			}
		}
	}
}
