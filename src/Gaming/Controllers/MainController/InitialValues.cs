/*
 * Keeps a table of start-up values keyed by ValueName, filled with eight empty slots when built.
 * Each slot records whether its data has arrived, is queued for sending, or failed. A slot becomes
 * set through SetValue or a successful SetResult, and becomes queued through SetQueue. SetResult
 * always ends the queued state.
 */
using Gaming.Controllers.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gaming.Controllers.MainController
{
	public class InitialValues : Dictionary<ValueName, IInitialValue>, IInitialValues
	{
		private object valueLock = new object();

		[ExcludeFromCodeCoverage]
		public bool AllSet => Values.Where(x => !x.IsQueued).All(x => x.IsSet);

		public InitialValues()
		{
			Add(ValueName.Settings,				new InitialValue());
			Add(ValueName.MicState,				new InitialValue());
			Add(ValueName.HeadsetBatteryState,	new InitialValue());
			Add(ValueName.HeadsetFwVersion,		new InitialValue());
			Add(ValueName.DongleFwVersion,		new InitialValue());
			Add(ValueName.LedEngineFwVersion,	new InitialValue());
			Add(ValueName.ApiVersion,			new InitialValue());
			Add(ValueName.EqualizerControl,		new InitialValue());
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for a name that was not added. This outer lock
		/// serializes calls made through the table, on top of each slot's own lock.
		/// </summary>
		public void SetValue(ValueName name, object value) 
		{
			lock (valueLock)
			{
				this[name].SetValue(value);
			}
		}

		public void SetQueue(ValueName name, object value)
		{
			lock (valueLock)
			{
				this[name].SetQueue(value);
			}
		}
		public void SetResult(ValueName name, CommandResult result)
		{
			lock (valueLock)
			{
				this[name].SetResult(result);
			}
		}

		public object GetValue(ValueName name)
		{
			lock (valueLock)
			{
				return this[name].GetValue();
			}
		}
		public T GetValue<T>(ValueName name)
		{
			lock (valueLock)
			{
				return this[name].GetValue<T>();
			}
		}
		
		/// <summary>
		/// Slots that are queued keep their value and pending data; only their error is reset.
		/// </summary>
		public void ClearAll()
		{
			foreach (var item in this)
			{
				lock (valueLock)
				{
					item.Value.Clear();
				}
			}
		}
	}
	/// <summary>
	/// Setting a non-null value clears the queued flag, and queueing a non-null value clears the
	/// set flag.
	/// </summary>
	public class InitialValue : IInitialValue
	{
		private object valueLock = new object();
		private object value;
		private object queuedValue;

		public bool IsSet { get; private set; }
		public bool IsQueued { get; set; }

		[ExcludeFromCodeCoverage]
		public SendError Error { get; private set; }

		public void SetValue(object value)
		{
			lock (valueLock)
			{
				// A null value unsets the slot but leaves IsQueued as it was.
				if (value == null)
				{
					this.value = null;
					IsSet = false;
				}
				else
				{
					this.value = value;
					IsSet = true;
					IsQueued = false;
				}
			}
		}

		public void SetQueue(object value)
		{
			// A null value only drops the queued flag; the earlier queuedValue and IsSet stay
			// unchanged.
			if (value == null)
			{
				IsQueued = false;
				return;
			}

			queuedValue = value;
			IsSet = false;
			IsQueued = true;
		}

		public T GetValue<T>()
		{
			lock (valueLock)
			{
				if (!IsSet)
				{
					throw new Exception("Value not set");
				}

				return (T)value;
			}
		}

		public void DequeuedValue()
		{
			if (!IsQueued)
			{
				throw new Exception("Value not queued");
			}

			// SetValue marks the slot set and no longer queued, while queuedValue itself keeps its
			// data.
			SetValue(queuedValue);
		}

		public object GetValue()
		{
			lock (valueLock)
			{
				if (!IsSet) { throw new Exception("Value not set"); }

				return value;
			}
		}

		public void SetResult(CommandResult result)
		{
			lock (valueLock)
			{
				// On error the old value stays in the field but is hidden, since GetValue throws
				// while IsSet is false.
				if (!result.ProtocolResult.HasError)
				{
					value = result.Data;
					IsSet = true;
				}
				else
				{
					Error = result.ProtocolResult.Error;
					IsSet = false;
				}

				IsQueued = false;
				queuedValue = null;
			}
		}

		public void Clear()
		{
			lock (valueLock)
			{
				if (!IsQueued)
				{
					queuedValue = null;
					value = null;
					IsSet = false;
				}

				Error = SendError.None;
			}
		}

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			lock (valueLock)
			{
				if (value == null) return "Null";
				else return value.ToString();
			}
		}
	}
}
