using System;

namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
    public class ReceiveBuffer
    {
        public ReceiveBuffer()
        {
            // Sets Data to an empty array, so RemainingBytes works before Initialize.
            Reset();
        }

        private readonly byte[] _Head = new byte[SocketConnection.HEAD_SIZE];
        private int _HeadFill;

        public byte[] Data { get; private set; }
        public int RequiredBytes { get; private set; }
        public bool Pending { get; private set; }

        public int RemainingBytes
        {
            // Goes negative when more bytes arrive than required. Complete is true only at exactly
            // zero, so overshooting never completes.
            get { return (RequiredBytes - Data.Length); }
        }
        public bool Complete
        {
            get { return (RemainingBytes == 0); }
        }

        public void Initialize(int requiredBytes)
        {
            Data = new byte[] { };
            RequiredBytes = requiredBytes;
            // Only Reset clears Pending; Append and completion leave it set.
            Pending = true;
        }

        /// <summary>
        /// Reads the length header of the next message from the received bytes, starting at index,
        /// and moves index past the bytes taken. A header may arrive in several receives; its bytes
        /// are kept until it is whole, and only then is true returned with the announced length.
        /// </summary>
        public bool ReadHead(byte[] received, ref int index, int count, out int messageLength)
        {
            int headPart = Math.Min(_Head.Length - _HeadFill, count - index);
            Array.Copy(received, index, _Head, _HeadFill, headPart);
            index += headPart;
            _HeadFill += headPart;
            messageLength = 0;
            if (_HeadFill < _Head.Length)
                return false;
            _HeadFill = 0;
            if (BitConverter.IsLittleEndian)
                Array.Reverse(_Head);
            messageLength = BitConverter.ToInt32(_Head, 0);
            return true;
        }

        public void Append(byte[] dataToAppend)
        {
            if (Data.Length == 0)
            {
                // Keeps the caller's array itself rather than a copy.
                Data = dataToAppend;
            }
            else
            {
                // Every later append copies all bytes gathered so far.
                var minorData = new byte[Data.Length + dataToAppend.Length];
                System.Buffer.BlockCopy(Data, 0, minorData, 0, Data.Length);
                System.Buffer.BlockCopy(dataToAppend, 0, minorData, Data.Length, dataToAppend.Length);
                Data = minorData;
            }

            if (RemainingBytes < 0)
                System.Diagnostics.Debug.WriteLine("ReceiveBuffer: Inconsistent data retrieval!");
        }

        public void Reset()
        {
            Data = new byte[] { };
            RequiredBytes = 0;
            Pending = false;
        }
    }
}
