using System;
using System.Collections.Generic;

namespace SG2
{
	/// <summary>
	/// Guards a set of battle values against changes made behind the game's back (memory editing).
	/// The handler lists the values with Check; UpdateCheckSum records their sum after a legal
	/// write, and CheckSum compares the current sum with the recorded one.
	/// </summary>
	public class Checksumable
	{
		public delegate void OnChecksumableHandler(Checksumable checker);

		protected OnChecksumableHandler _handler;
		protected string _name;
		protected ulong _sum;
		protected ulong _checkSum;
		protected bool _hasCheckSum;
		protected bool _isValid;

		public Checksumable() : this(null, null)
		{
		}

		public Checksumable(OnChecksumableHandler handler, string name)
		{
			_handler = handler;
			_name = name;
			_hasCheckSum = false;
			_isValid = true;
		}

		/// <summary>
		/// Adds one value to the running sum. Each value is weighted by its place in the list, so
		/// two values swapped with each other also change the sum.
		/// </summary>
		public void Check(uint value)
		{
			_sum = unchecked(_sum * 31 + value);
		}

		public void Check(float value)
		{
			Check((uint)BitConverter.SingleToInt32Bits(value));
		}

		protected ulong Calculate()
		{
			_sum = 0;
			if (_handler != null)
			{
				_handler(this);
			}
			return _sum;
		}

		/// <summary>
		/// False when a watched value differs from what the last UpdateCheckSum saw, and from then
		/// on, even after later updates. Before the first UpdateCheckSum the check passes.
		/// </summary>
		public bool CheckSum()
		{
			if (_hasCheckSum && _isValid && Calculate() != _checkSum)
			{
				Dbg.Error("Checksum mismatch: " + _name);
				_isValid = false;
			}
			return _isValid;
		}

		public void UpdateCheckSum()
		{
			_checkSum = Calculate();
			_hasCheckSum = true;
		}
	}

	/// <summary>
	/// All the checkers of one quest, checked and updated together once per turn.
	/// </summary>
	public class ChecksumableManager
	{
		protected List<Checksumable> _checksumables = new List<Checksumable>();

		public void Add(Checksumable checksumable)
		{
			if (checksumable != null && !_checksumables.Contains(checksumable))
			{
				_checksumables.Add(checksumable);
			}
		}

		public void Remove(Checksumable checksumable)
		{
			_checksumables.Remove(checksumable);
		}

		public void Clear()
		{
			_checksumables.Clear();
		}

		/// <summary>
		/// Every checker is checked, even after one has failed, so each mismatch gets logged.
		/// </summary>
		public bool CheckSum()
		{
			bool result = true;
			foreach (Checksumable checksumable in _checksumables)
			{
				result &= checksumable.CheckSum();
			}
			return result;
		}

		public void UpdateCheckSum()
		{
			foreach (Checksumable checksumable in _checksumables)
			{
				checksumable.UpdateCheckSum();
			}
		}
	}
}
