/*
 * Tracks one asynchronous transaction made of one or more atomic operations and, when asked,
 * drives the shared progress bar from its completion count. Each instance takes a unique ID from a
 * static counter. Setting TotalNumberOfOperations above 1 on an instance that controls the
 * progress bar makes it the single current transaction and resets the display to 0. Each later
 * AtomicOperationCompleted call advances the count, and only for that current transaction updates
 * the percentage or stops the display on the last operation. AsynchTransactionDataWithParameter
 * pairs such a transaction with one extra caller-supplied object.
 */
using System;
using TelviTec.FusionView.Utilities;
using Progress = TelviTec.FusionView.Utilities.ProgressController;

namespace TelviTec.FusionView.UILogic
{
	#region Transaction support classes

	public class AsynchTransactionData
	{
		#region private variables
		/// <summary>
		/// The one transaction whose progress is on screen; it is set in TotalNumberOfOperations
		/// and cleared when that transaction finishes, both under the type lock.
		/// </summary>
		private static AsynchTransactionData _currTransactionData;
		private static int _lastID = 0;

		private int _id = 0;
		private object _caller = null;
		private object _transactionParameter = null, _transactionParameter2 = null;
		private AsyncTransactionType _type = AsyncTransactionType.None;
		private bool _controlProgressBar = false;

		private int _numberOfCompletedOperations = 0;
		/// <summary>
		/// Defaults to 1, so a transaction whose total is never set counts as completed after its
		/// first AtomicOperationCompleted.
		/// </summary>
		private int _totalNumberOfAtiomicOperations = 1;
		#endregion

		#region Constructor
		public AsynchTransactionData(object caller, object parameter, 
            AsyncTransactionType type, bool controlProgressBar)
		{
			Logger.Assert( caller != null &&
				type != AsyncTransactionType.None );
			// IDs start at 1 because the counter is incremented before it is read, and the lock
			// keeps two constructors from taking the same value.
			lock (typeof(AsynchTransactionData)) // protect static variable _lastID
                _id = ++_lastID;

			_caller = caller;
			_transactionParameter = parameter;
			_type = type;
			_controlProgressBar = controlProgressBar;
		}
		#endregion

		#region Public properties and methods

		public int ID
		{
			get{ return _id; }
		}

		public object Parameter
		{
			get{ return _transactionParameter; }
		}

		public object Parameter2
		{
			get{ return _transactionParameter2; }
			set{ _transactionParameter2 = value; }
		}

		// set before actually issueing the transaction
		public int TotalNumberOfOperations
		{
			// Set this before any operation completes; with a total of 1 or less, or without
			// progress control, the progress bar is left untouched.
			set
			{
				_totalNumberOfAtiomicOperations = value;
				if( _totalNumberOfAtiomicOperations > 1 &&
					_controlProgressBar )
				{
                    lock (typeof(AsynchTransactionData)) // protect static variable _currTransactionData
                        _currTransactionData = this;
                    
                    Progress.Update(0);
				}
			}
		}

		public bool IsCompleted
		{
			get{ return _numberOfCompletedOperations >= 
					_totalNumberOfAtiomicOperations; }
		}

		public AsyncTransactionType TransactionType
		{
			get { return _type; }
		}
		#endregion

		#region Atomic and Complete operation handling
		internal void AtomicOperationCompleted()
		{
			_numberOfCompletedOperations++;
			Logger.Assert( _numberOfCompletedOperations 
                <= _totalNumberOfAtiomicOperations );

            lock (typeof(AsynchTransactionData)) // protect static variable _currTransactionData
            {
                // Only the transaction that last claimed the progress bar reports to it; one
                // displaced by a newer transaction completes silently. Example: with 4 operations,
                // completions 1 to 3 show 25, 50 and 75 percent, and the 4th stops the display and
                // frees the slot.
                if ((this == _currTransactionData) &&
                    (_totalNumberOfAtiomicOperations > 1) &&
                    _controlProgressBar)
                {
                    if (_numberOfCompletedOperations < _totalNumberOfAtiomicOperations)
                    {
                        Progress.Update((double)_numberOfCompletedOperations /
                     _totalNumberOfAtiomicOperations * 100);
                    }
                    else
                    {
                        Progress.StopUpdate();
                        _currTransactionData = null;
                    }
                }
            }
		}
		#endregion

		#region Comparison method
		public bool IsCaller(object obj)
		{
			if( obj == null )
				return false;
            // Reference comparison: the transaction belongs to obj only when obj is the very
            // object passed as caller.
            return _caller == obj;
		}
		#endregion

		#region ToString
		public override string ToString()
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder(
				"=== Transaction data: \n  id = ");
			b.Append(_id);
			if( _transactionParameter != null )
			{
				// Only camera and camera group parameters are named in the text; any other
				// parameter type is left out.
				if (_transactionParameter is UICamera)
				{
					b.Append(", camera ");
					b.Append((_transactionParameter as UICamera).Name);
				}
				else if (_transactionParameter is UICameraGroup)
				{
					b.Append(", camera group ");
					b.Append((_transactionParameter as UICameraGroup).Name);
				}
			}
			b.Append(", type = ");
			b.Append(_type.ToString());
			b.AppendFormat(", operation # {0} of {1}", 
                _numberOfCompletedOperations, _totalNumberOfAtiomicOperations);
			return b.ToString();
		}
		#endregion
	}

	public class AsynchTransactionDataWithParameter
	{
		private AsynchTransactionData _transactionData = null;
		private object _additionalParameter = null;

		public AsyncTransactionType TransactionType
		{
			get { return _transactionData.TransactionType; }
		}
		public AsynchTransactionDataWithParameter(
			AsynchTransactionData data, object obj)
		{
			_transactionData = data;
			_additionalParameter = obj;
		}

		public AsynchTransactionData TransactionData
		{
			get { return _transactionData; }
		}

		public object AdditionalParameter
		{
			get { return _additionalParameter; }
		}
	}
	#endregion
}
