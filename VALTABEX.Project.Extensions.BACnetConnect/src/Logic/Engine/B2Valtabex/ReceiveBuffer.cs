/*
 * Accumulates incoming byte chunks until a previously announced byte count is reached. Initialize
 * sets the target and marks the buffer pending, and Append grows Data. Complete reports when the
 * received length equals the target exactly, and Reset returns the buffer to an idle, empty state.
 */
using System;
using System.Diagnostics;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.B2Valtabex
{
    #region ReceiveBuffer
    public class ReceiveBuffer
    {
        public ReceiveBuffer()
        {
            Reset();
        }

        public byte[] Data { get; private set; }
        public int RequiredBytes { get; private set; }
        public bool Pending { get; private set; }

        public int RemainingBytes
        { get { return RequiredBytes - Data.Length; } }

        /// <summary>
        /// Complete is also true right after Reset, because both counts are 0; only Pending tells
        /// an idle buffer apart.
        /// </summary>
        public bool Complete
        { get { return RemainingBytes == 0; } }

        public void Initialize(int requiredBytes)
        {
            Data = new byte[0];
            RequiredBytes = requiredBytes;
            Pending = true;
        }

        public void Append(byte[] dataToAppend)
        {
            // The first chunk is stored by reference, not copied.
            if (Data.Length == 0)
            { Data = dataToAppend; }
            else
            {
                byte[] concatenatedData = new byte[Data.Length + dataToAppend.Length];
                Buffer.BlockCopy(Data, 0, concatenatedData, 0, Data.Length);
                Buffer.BlockCopy(dataToAppend, 0, concatenatedData, Data.Length, dataToAppend.Length);
                Data = concatenatedData;
            }
            // Receiving more bytes than required leaves RemainingBytes negative, so Complete stays
            // false; only a debug message records it. Example: Initialize(10), then appending 4
            // and then 8 bytes, gives -2.
            if (RemainingBytes < 0)
            { Debug.WriteLine("ReceiveBuffer: Inconsistent data retrieval!"); }
        }

        public void Reset()
        {
            Data = new byte[0];
            RequiredBytes = 0;
            Pending = false;
        }
    }
    #endregion
}
