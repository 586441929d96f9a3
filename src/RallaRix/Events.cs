/*
 * Defines event argument types for progress and error notifications. Each type takes its values in
 * its constructor and stores them through private setters, so handlers can read them but cannot
 * change them.
 */
using System;

using RallaRix;


namespace RallaRix
{
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Has a single member, so every instance reports GenerateSequence.
		/// </summary>
		public enum TaskType
		{
			GenerateSequence = 0
		}

		private TaskType _taskType;
        public TaskType taskType
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return this._taskType; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set { this._taskType = value; }
        }

		/// <summary>
		/// Stored as given, with no range check or clamping in this class.
		/// </summary>
		private float _progress;
        public float progress
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return this._progress; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set { this._progress = value; }
        }

		/// <summary>
		/// Both values are assigned through the private setters; these are the only writes to the
		/// backing fields.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ProgressEventArgs(ProgressEventArgs.TaskType taskType, float progress)
		{
			this.taskType = taskType;
			this.progress = progress;
		}
	}

	public class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Has a single member, so every instance reports GeneralError.
		/// </summary>
		public enum ErrorType
		{
			GeneralError = 0
		}

		private ErrorType _type;
        public ErrorType type
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return this._type; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set { this._type = value; }
        }

		/// <summary>
		/// Kept exactly as passed to the constructor, including null or empty text.
		/// </summary>
		private string _description;
        public string description
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return this._description; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set { this._description = value; }
        }

		/// <summary>
		/// Both values are assigned through the private setters; after construction the error type
		/// and text cannot change.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ErrorEventArgs(ErrorEventArgs.ErrorType errorType, string errorDescription)
		{
			this.type = errorType;
			this.description = errorDescription;
		}
	}
}
