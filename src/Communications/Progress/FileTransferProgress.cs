/*
 * Progress report for a file transfer in which each value has a companion flag telling whether it
 * was assigned, so a single report can update only some fields.
 */
namespace Garlavia.Melmedor.AS950.Communications.Progress
{
	public class FileTransferProgress
	{
		private ulong _bytesTransferred;
		private ulong _totalBytesToTransfer;
		private string _statusMessage;

		public ulong BytesTransferred 
		{ 
			get 
			{ 
				return _bytesTransferred; 
			} 
			set
			{
				_bytesTransferred = value;
				IsBytesTransferredSet = true;
			}
		}
		
		/// <summary>
		/// Assigning any value, even zero or null, sets its flag. The flags start false on a new
		/// instance, and their public setters can also change them directly.
		/// </summary>
		public bool IsBytesTransferredSet { get; set; }

		public ulong TotalBytesToTransfer 
		{ 
			get 
			{ 
				return _totalBytesToTransfer; 
			} 
			set
			{
				_totalBytesToTransfer = value;
				IsTotalBytesToTransferSet = true;
			}
		}

		public bool IsTotalBytesToTransferSet { get; set; }
		
		
		public string StatusMessage 
		{ 
			get 
			{ 
				return _statusMessage; 
			} 
			set
			{
				_statusMessage = value;
				IsStatusMessageSet = true;
			}
		}
		
		public bool IsStatusMessageSet { get; set; }
	}
}
