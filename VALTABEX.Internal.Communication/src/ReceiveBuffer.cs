using System;
using System.Diagnostics;

namespace VALTABEX.Internal.Communication
{
	/// <summary>
	/// Class that saves received bytes and indicates how many bytes are required until the complete content has
	/// been transferred.
	/// </summary>
	public class ReceiveBuffer
	{
		private byte[] data;
		private int requiredBytes;
		private bool pending;
		private byte[] head = new byte[SocketConnection.HEAD_SIZE];
		private int headFill;


		/// <summary>
		/// Initializes a new instance of the <see cref="ReceiveBuffer"/> class.
		/// </summary>
		public ReceiveBuffer()
		{
			// Leaves Data as an empty array rather than null, which RemainingBytes and Append rely
			// on.
			this.Reset();
		}
		

		/// <summary>
		/// Gets the <see cref="byte"/> array of data that has been appended to the buffer already.
		/// </summary>
		/// <value>
		/// A <see cref="byte"/> array containing all received data.
		/// </value>
		public byte[] Data
		{
			get
			{
				return this.data;
			}
			private set
			{
				this.data = value;
			}
		}

		/// <summary>
		/// Gets the bytes of data that are required for a message to be completely transferred.
		/// </summary>
		/// <value>
		/// The required bytes.
		/// </value>
		public int RequiredBytes
		{
			get
			{
				return this.requiredBytes;
			}
			private set
			{
				this.requiredBytes = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the transferral of bytes is currently pending.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the transferral of bytes is pending; otherwise, <see langword="false" />.
		/// </value>
		public bool Pending
		{
			get
			{
				return this.pending;
			}
			private set
			{
				this.pending = value;
			}
		}

		/// <summary>
		/// Gets the bytes that are remaining to be transferred before the current message is complete.
		/// </summary>
		/// <value>
		/// The remaining bytes that are required until the message is complete.
		/// </value>
		public int RemainingBytes
		{
			get
			{
				// Goes negative when more bytes arrive than required. For example, RequiredBytes
				// 10 with 4 bytes stored gives 6, and 12 bytes stored gives -2.
				return this.RequiredBytes - this.Data.Length;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance indicates that the current transferral is complete.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if this instance is complete; otherwise, <see langword="false" />.
		/// </value>
		public bool Complete
		{
			get
			{
				// True only on an exact match, so an overrun never counts as complete.
				return this.RemainingBytes == 0;
			}
		}


		/// <summary>
		/// Initializes a new receive operation given the specified amount of bytes that are required for the message to be
		/// completed.
		/// </summary>
		/// <param name="requiredBytes">The bytes required to complete the message.</param>
		public void Initialize(int requiredBytes)
		{
			this.Data = new byte[0];
			this.RequiredBytes = requiredBytes;
			this.Pending = true;
		}

		/// <summary>
		/// Reads the length header of the next message from the received bytes, starting at index, and moves index past
		/// the bytes taken. A header may arrive in several receives; its bytes are kept until it is whole.
		/// </summary>
		/// <param name="received">The bytes of the current receive.</param>
		/// <param name="index">The position of the first unread byte.</param>
		/// <param name="count">The number of bytes received.</param>
		/// <param name="messageLength">The length the header announces, once it is whole.</param>
		/// <returns><see langword="true" /> when the header is whole; otherwise, <see langword="false" />.</returns>
		public bool ReadHead(byte[] received, ref int index, int count, out int messageLength)
		{
			int headPart = Math.Min(this.head.Length - this.headFill, count - index);
			Array.Copy(received, index, this.head, this.headFill, headPart);
			index += headPart;
			this.headFill += headPart;
			messageLength = 0;
			if(this.headFill < this.head.Length)
			{
				return false;
			}
			this.headFill = 0;
			if(BitConverter.IsLittleEndian)
			{
				Array.Reverse(this.head);
			}
			messageLength = BitConverter.ToInt32(this.head, 0);
			return true;
		}

		/// <summary>
		/// Appends the specified data to the buffer.
		/// </summary>
		/// <param name="dataToAppend">The data to append to the current receive buffer.</param>
		public void Append(byte[] dataToAppend)
		{
			// While nothing is stored, the caller's array itself becomes the buffer without a
			// copy, so later changes to that array show up in Data.
			if(this.Data.Length == 0)
			{
				// Nothing has been appended yet; move new data into the buffer!
				this.Data = dataToAppend;
			}
			else
			{
				// Some data has been appended, so re-allocate some new space and append it.
				var newData = new byte[this.Data.Length + dataToAppend.Length];
					
				// Every later append copies all bytes stored so far into a new array.
				Buffer.BlockCopy(this.Data, 0, newData, 0, this.Data.Length);
				Buffer.BlockCopy(dataToAppend, 0, newData, this.Data.Length, dataToAppend.Length);

				this.Data = newData;
			}
			
			// Sanity check
			if(this.RemainingBytes < 0)
			{
				// Only writes debug output; the extra bytes stay in Data.
				Debug.WriteLine("ReceiveBuffer: Inconsistent data retrieval!");
			}
		}

		/// <summary>
		/// Resets the receive buffer.
		/// </summary>
		public void Reset()
		{
			// After a reset, Complete reports true, because 0 required minus 0 stored is 0.
			this.Data = new byte[0];
			this.RequiredBytes = 0;
			this.Pending = false;
		}
	}
}
