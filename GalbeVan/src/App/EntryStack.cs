using System;
using System.Collections;
using System.Collections.Generic;


namespace App
{
	/// <summary>
	/// Stack of entries, each holding a target item and its expected value
	/// </summary>
	public class EntryStack
	{
		#region Private Members

		/// <summary>
		/// Reference of the list containing all entries
		/// </summary>
		private List<StackEntry> entries;


		/// <summary>
		/// Indicates whether strict mode is active
		/// </summary>
		private bool strictMode;

		#endregion Privates Members

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public EntryStack()
		{
			this.entries = new List<StackEntry>();
		}

		#endregion Constructors

		#region Private Methodes

		/// <summary>
		/// Indicates whether an entry can be popped
		/// </summary>
		/// <returns>True if the list holds entries and strict mode is off, otherwise False</returns>
		bool HasPoppableEntries()
		{
			// Strict mode blocks popping even when entries remain; an empty stack is never
			// poppable.
			if (this.entries.Count > 0)
			{
				if (this.strictMode) 
					return false;
				else 
					return true;
			}
			else
				return false;
		}

		#endregion Private Methodes

		#region Public Methodes

		/// <summary>
		/// Add an entry to the list
		/// </summary>
		/// <param name="fileHeader">The entry to store</param>
		public void Push(StackEntry fileHeader)
		{
			// Any failure is re-thrown as a plain Exception with the original message appended, so
			// callers cannot catch specific exception types.
			try
			{
				if (this.entries != null) 
                    this.entries.Add(fileHeader);
				else 
					throw new Exception("File Header Array Null");
			}
			catch (Exception e)
			{
				throw new Exception("Unable to add in File Header Array" + e.Message);
			}
		}

		/// <summary>
		/// Removes the last entry added to the collection
		/// </summary>
		/// <returns>The target item of the removed entry</returns>
		public GalbeVan.Item Pop()
		{
			try
			{
				// On an empty list the index is -1, so the indexer throws and the wrapped
				// exception reports it. Nothing is removed in that case.
				StackEntry tmpFileHeader = (StackEntry)this.entries[this.entries.Count - 1];
				// The entry is removed before its value is checked, so it is gone even if
				// CheckValue throws.
				this.entries.RemoveAt(this.entries.Count - 1);
				
				// The stored expected value is passed to the item's CheckValue; the returned flag
				// does not affect what Pop returns.
				tmpFileHeader.Target.CheckValue(tmpFileHeader.State);
                return tmpFileHeader.Target;
            }
			catch (Exception e)
			{
				throw new Exception("Unable to get last File Header in Array" + e.Message);
			}
		}



		public void Clear()
		{
			try
			{
				if(this.entries != null) 
					this.entries.Clear();
				else 
					throw new Exception("File Header Array Null");
			}
			catch (Exception e)
			{
				throw new Exception("Unable to clear File Header Array" + e.Message);
			}
		}
		
		#endregion Public Methodes

		#region Public Properties

		/// <summary>
		/// Reports whether Pop may be used. Pop itself does not consult this or strict mode.
		/// </summary>
		public bool CanPop
		{
			get { return this.HasPoppableEntries(); }
		}
		
		/// <summary>
		/// Write-only switch; while it is true, CanPop always reports false.
		/// </summary>
		public bool StrictMode
		{
			set { this.strictMode = value; }
		}

		#endregion Public Properties
	}
}
