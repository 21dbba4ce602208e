using System;
using System.Windows.Input;
	  
namespace ValraRo.ViewModel
{
	public class DelegateCommand : ICommand
	{
		private readonly Action _mExecute;

		private readonly Func<bool> _mCanExecute;

		public event EventHandler CanExecuteChanged;

		public DelegateCommand (Action execute)
		: this(execute, () =>
			{
				return true;
			})
		{
		}

		public DelegateCommand (Action execute, Func<bool> canexecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");
			_mExecute = execute;
			_mCanExecute = canexecute;
		}

		public bool CanExecute (object p)
		{
			return _mCanExecute == null || _mCanExecute();
		}

		public void Execute (object p)
		{
			if (CanExecute(null))
				_mExecute();
		}

		public void RaiseCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A command whose sole purpose is to 
	/// relay its functionality to other
	/// objects by invoking delegates. The
	/// default return value for the CanExecute
	/// method is 'true'. The execution logic only
	/// runs for the filter parameters
	/// "All", "Music", "Picture", "Document" and "Custom".
	/// </summary>
	public class ParameterCommand<T> : ICommand
	{
		public event EventHandler CanExecuteChanged;

		private readonly Action _mExecute;

		private readonly Func<bool> _mCanExecute;

		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		public ParameterCommand (Action execute)
		: this(execute, () =>
			{
				return true;
			})
		{
		}

		/// <summary>
		/// Creates a new command.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		/// <param name="canexecute">The execution status logic.</param>
		public ParameterCommand (Action execute, Func<bool> canexecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");
			_mExecute = execute;
			_mCanExecute = canexecute;
		}

		public bool CanExecute (object p)
		{
			return _mCanExecute == null || _mCanExecute();
		}

		public void Execute (object p)
		{
			if ("All".Equals(p as string))
				if (CanExecute(null))
					_mExecute();
			if ("Music".Equals(p as string))
				if (CanExecute(null))
					_mExecute();
			if ("Picture".Equals(p as string))
				if (CanExecute(null))
					_mExecute();
			if ("Document".Equals(p as string))
				if (CanExecute(null))
					_mExecute();
			if ("Custom".Equals(p as string))
				if (CanExecute(null))
					_mExecute();                   
		}

		public void RaiseCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(this, EventArgs.Empty);
		}
	}
}
