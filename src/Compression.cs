namespace PSVRender
{
	/// <summary>
	/// Compression formats, in the order of MainForm's DecompCombo.
	/// </summary>
	public enum CompressionRoutines { eLZ2 }

	/// <summary>
	/// One unpack or pack job: the routine, the buffers and offsets it works on, and the
	/// unpacked size.
	/// </summary>
	public class CompressionDataVar
	{
		public CompressionRoutines nDecRoutine;
		public byte[] SrcBuffer;
		public uint nSrcOff;
		public byte[] WorkingBuffer;
		public uint nWorkOff;
		public uint nDecompressedSize;

		/// <summary>
		/// Unpacks the stream at nSrcOff of SrcBuffer into WorkingBuffer from nWorkOff on, and
		/// sets nDecompressedSize to the bytes written.
		/// </summary>
		public void DecompressData()
		{
			switch (nDecRoutine)
			{
				case CompressionRoutines.eLZ2:
					DecompressLZ2();
					break;
			}
		}

		/// <summary>
		/// Packs SrcBuffer[0, nDecompressedSize) into WorkingBuffer from nWorkOff on.
		/// </summary>
		public void RecompressData()
		{
			switch (nDecRoutine)
			{
				case CompressionRoutines.eLZ2:
					RecompressLZ2();
					break;
			}
		}

		/// <summary>
		/// Chunks of header CCCLLLLL (command C, L+1 bytes of output), or 111CCCLL LLLLLLLL for a
		/// 10-bit length, until $FF.
		/// </summary>
		private void DecompressLZ2()
		{
			uint nSrc = nSrcOff, nDst = nWorkOff;
			byte nHeader;
			while ((nHeader = SrcBuffer[nSrc++]) != 0xFF)
			{
				int nCommand = nHeader >> 5, nLength = (nHeader & 0x1F) + 1;
				if (nCommand == 7)
				{
					nCommand = (nHeader >> 2) & 7;
					nLength = (((nHeader & 3) << 8) | SrcBuffer[nSrc++]) + 1;
				}
				switch (nCommand)
				{
					case 0:		// Direct copy
						for (int i = 0; i < nLength; i++)
						{
							WorkingBuffer[nDst++] = SrcBuffer[nSrc++];
						}
						break;
					case 1:		// Byte fill
						for (int i = 0; i < nLength; i++)
						{
							WorkingBuffer[nDst++] = SrcBuffer[nSrc];
						}
						nSrc++;
						break;
					case 2:		// Word fill
						for (int i = 0; i < nLength; i++)
						{
							WorkingBuffer[nDst++] = SrcBuffer[nSrc + (i & 1)];
						}
						nSrc += 2;
						break;
					case 3:		// Increasing fill
						byte nValue = SrcBuffer[nSrc++];
						for (int i = 0; i < nLength; i++)
						{
							WorkingBuffer[nDst++] = nValue++;
						}
						break;
					case 4:		// Repeat from a big-endian address in the output
						uint nFrom = nWorkOff + (uint)(SrcBuffer[nSrc] << 8 | SrcBuffer[nSrc + 1]);
						nSrc += 2;
						for (int i = 0; i < nLength; i++)
						{
							WorkingBuffer[nDst++] = WorkingBuffer[nFrom++];
						}
						break;
				}
			}
			nDecompressedSize = nDst - nWorkOff;
		}

		/// <summary>
		/// Greedy: at each byte, the longer of a byte fill and a repeat of earlier output, where
		/// either saves space, else the byte joins a direct copy.
		/// </summary>
		private void RecompressLZ2()
		{
			uint nDst = nWorkOff, nCopyStart = 0, nSrc = 0;
			while (nSrc < nDecompressedSize)
			{
				int nMax = (int)System.Math.Min(1024, nDecompressedSize - nSrc);
				int nFill = 1;
				while (nFill < nMax && SrcBuffer[nSrc + nFill] == SrcBuffer[nSrc])
				{
					nFill++;
				}
				int nRepeat = 0;
				uint nRepeatFrom = 0;
				for (uint nFrom = 0; nFrom < nSrc && nFrom <= 0xFFFF; nFrom++)
				{
					int nMatch = 0;
					while (nMatch < nMax && SrcBuffer[nFrom + nMatch] == SrcBuffer[nSrc + nMatch])
					{
						nMatch++;
					}
					if (nMatch > nRepeat)
					{
						nRepeat = nMatch;
						nRepeatFrom = nFrom;
					}
				}

				if (nFill < 3 && nRepeat < 4 && nSrc - nCopyStart < 1024)
				{
					nSrc++;
					continue;
				}
				WriteCopy(ref nDst, nCopyStart, nSrc);
				if (nFill >= 3 && nFill >= nRepeat)
				{
					WriteHeader(ref nDst, 1, nFill);
					WorkingBuffer[nDst++] = SrcBuffer[nSrc];
					nSrc += (uint)nFill;
				}
				else if (nRepeat >= 4)
				{
					WriteHeader(ref nDst, 4, nRepeat);
					WorkingBuffer[nDst++] = (byte)(nRepeatFrom >> 8);
					WorkingBuffer[nDst++] = (byte)nRepeatFrom;
					nSrc += (uint)nRepeat;
				}
				nCopyStart = nSrc;
			}
			WriteCopy(ref nDst, nCopyStart, nSrc);
			WorkingBuffer[nDst] = 0xFF;
		}

		private void WriteCopy(ref uint nDst, uint nFrom, uint nTo)
		{
			if (nTo > nFrom)
			{
				WriteHeader(ref nDst, 0, (int)(nTo - nFrom));
				for (uint i = nFrom; i < nTo; i++)
				{
					WorkingBuffer[nDst++] = SrcBuffer[i];
				}
			}
		}

		private void WriteHeader(ref uint nDst, int nCommand, int nLength)
		{
			nLength--;
			if (nLength < 32)
			{
				WorkingBuffer[nDst++] = (byte)(nCommand << 5 | nLength);
			}
			else
			{
				WorkingBuffer[nDst++] = (byte)(0xE0 | nCommand << 2 | nLength >> 8);
				WorkingBuffer[nDst++] = (byte)nLength;
			}
		}
	}
}
