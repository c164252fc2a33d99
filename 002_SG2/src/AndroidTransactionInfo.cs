/*
 * Holds transaction records in a dictionary keyed by string, each with a transaction id, a product
 * id and a signature. The constructor starts the dictionary empty, so it stays non-null unless the
 * setter assigns null.
 */
using System.Collections.Generic;


public class AndroidTransactionInfo
{
	public class TransactionData
	{
		private string _transactionId;

		private string _productId;

		private string _signature;

		public string TransactionId
		{
			get
			{
				return _transactionId;
			}
			set
			{
				_transactionId = value;
			}
		}

		public string ProductId
		{
			get
			{
				return _productId;
			}
			set
			{
				_productId = value;
			}
		}

		public string Signature
		{
			get
			{
				return _signature;
			}
			set
			{
				_signature = value;
			}
		}
	}

	private Dictionary<string, TransactionData> _transactionDataList;

	public Dictionary<string, TransactionData> TransactionDataList
	{
		get
		{
			return _transactionDataList;
		}
		set
		{
			_transactionDataList = value;
		}
	}

	public AndroidTransactionInfo()
	{
		_transactionDataList = new Dictionary<string, TransactionData>();
	}
}
