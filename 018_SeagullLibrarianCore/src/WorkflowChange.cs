using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// A Workflow Change which contains elements to describe a change in a Workflow
	/// </summary>
	public class WorkflowChange
	{
		#region Members
		private bool _workflowDeleted = false;
		private List<int> _fileStatesToDelete;
		private List<FileState> _fileStatesToAdd;
		private List<FileState> _fileStatesToUpdate;
		private Dictionary<int, int> _fileStatesToMap;
		private List<int> _fileStatesOrder;
		#endregion
		/// <summary>
		/// If a workflow should be deleted
		/// </summary>
		public bool WorkflowDeleted
		{
			get { return _workflowDeleted; }
			set { _workflowDeleted = value; }
		}

		/// <summary>
		/// List of file states to delete from workflow
		/// </summary>
		public List<int> FileStatesToDelete
		{
			get { return _fileStatesToDelete; }
			set { _fileStatesToDelete = value; }
		}

		/// <summary>
		/// A list of file states to add to the workflow
		/// </summary>
		public List<FileState> FileStatesToAdd
		{
			get { return _fileStatesToAdd; }
			set { _fileStatesToAdd = value; }
		}

		/// <summary>
		/// List of file states to update
		/// </summary>
		public List<FileState> FileStatesToUpdate
		{
			get { return _fileStatesToUpdate; }
			set { _fileStatesToUpdate = value; }
		}

		/// <summary>
		/// Dictionary containing a mapping of old workflow state ids and new workflow state ids.
		/// </summary>
		/// <remarks>
		/// The key values represent the deleted file state and the 
		/// values represent the file states they will be converted to.
		/// </remarks>
		public Dictionary<int, int> FileStatesToMap
		{
			get { return _fileStatesToMap; }
			set { _fileStatesToMap = value; }
		}

		/// <summary>
		/// Specifies the order of the file states
		/// </summary>
		public List<int> FileStatesOrder
		{
			get { return _fileStatesOrder; }
			set { _fileStatesOrder = value; }
		}

		/// <summary>
		/// Determines whether or not a workflow change has any changes.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				// A list that is set but empty still counts as a change; WorkflowDeleted is not
				// checked here.
				bool valid = this._fileStatesToDelete != null ||
							 this._fileStatesToAdd != null ||
							 this._fileStatesToUpdate != null ||
							 this._fileStatesToMap != null ||
							 this._fileStatesOrder != null;
				return valid;
			}
		}
	}
}
