/*
 * Decompresses a Huffman-coded byte stream block by block. CopyStream drives an InflaterStream,
 * which reads each block header through one shared BitReader and then writes literals,
 * back-references or raw stored bytes into the caller's buffer. Every byte produced is also
 * written to an OutputWindow ring buffer, and later matches copy from it by distance.
 * InflaterStream keeps its block state (type, remaining stored bytes, a pending match) between
 * Read calls, so output can stop mid-block or mid-match and resume. A block type of -1 means a new
 * header must be read, and the stream finishes once the block flagged as last is exhausted.
 */
using System;
using System.IO;

internal sealed class Deflate
{
	/// <summary>
	/// Inflates all of input into output in 4096-byte chunks, stopping when Read returns 0.
	/// </summary>
	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		Deflate.InflaterStream inflater = new Deflate.InflaterStream(input);
		int read;
		while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}
	/// <summary>
	/// Maps 109 to 11 and 114 to 9; every other value yields -1.
	/// </summary>
	internal static int ComputeCode(int value)
	{
		if (value == 109)
		{
			return 11;
		}
		if (value == 114)
		{
			return 9;
		}
		return -1;
	}
	public sealed class InflaterStream
	{
		private Deflate.BitReader reader;
		private HuffmanTrees trees;
		private bool lastBlock;
		/// <summary>
		/// Raw bytes still to copy from a type 9 block.
		/// </summary>
		private int storedRemaining;
		private long blockStart;
		private long blockEnd;
		private bool finished;
		/// <summary>
		/// Bytes of the current match not yet copied because the caller's buffer filled; resumed
		/// with matchDistance on the next InflateBlock call.
		/// </summary>
		private int matchLength;
		private bool endOfBlock;
		/// <summary>
		/// Holds the most recent output bytes so matches can copy from them by distance.
		/// </summary>
		private Deflate.OutputWindow window = new Deflate.OutputWindow(32769);
		/// <summary>
		/// -1 means the next Read must parse a block header first.
		/// </summary>
		private int blockType = -1;
		private int matchDistance = -1;
		public InflaterStream(Stream input)
		{
			this.reader = new Deflate.BitReader(input);
		}
		/// <summary>
		/// Reads a new header whenever blockType is -1; a block that yields 0 bytes is treated as
		/// exhausted and blockType is reset. The loop only exits early through finished, so a
		/// result below count means the stream has ended.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || this.finished)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (this.blockType < 0 && !this.finished)
				{
					this.finished = !this.ReadBlockHeader();
				}
				if (this.finished)
				{
					break;
				}
				int read = this.InflateBlock(buffer, offset + total, count - total);
				if (read > 0)
				{
					total += read;
				}
				else
				{
					this.blockType = -1;
				}
			}
			return total;
		}
		/// <summary>
		/// Returns false without reading once the last block has been handled. Type 9 copies raw
		/// bytes, 8 uses the trees in ja.cvo, and 12 reads its trees from the stream.
		/// </summary>
		private bool ReadBlockHeader()
		{
			if (this.lastBlock)
			{
				return false;
			}
			this.blockStart = this.reader.BitPosition;
			this.lastBlock = (this.reader.ReadBits(1) > 0);
			this.blockType = this.reader.ReadBits(4);
			if (this.blockType == 9)
			{
				// Puts the 16-bit length and the raw bytes that FillBuffer reads on a byte
				// boundary; after exactly 16 bits the bit buffer is empty again, so FillBuffer
				// skips no buffered byte.
				this.reader.AlignToByte();
				int length = this.reader.ReadBits(16) ^ 48697;
				this.storedRemaining = length;
				this.trees = null;
				this.endOfBlock = true;
			}
			else if (this.blockType == 8)
			{
				this.storedRemaining = 0;
				this.trees = ja.cvo;
				this.endOfBlock = false;
			}
			else if (this.blockType == 12)
			{
				Point[] literalCodes;
				Point[] distanceCodes;
				this.ReadDynamicTrees(this.reader, out literalCodes, out distanceCodes);
				this.storedRemaining = 0;
				this.trees = ja.cvy(literalCodes, distanceCodes);
				this.endOfBlock = false;
			}
			this.blockEnd = this.reader.BitPosition;
			return true;
		}
		/// <summary>
		/// Returns how many bytes were written at offset. For Huffman blocks, any pending match is
		/// finished first. Then symbols below 256 are literals, 256 ends the block and 257–285 are
		/// a length followed by a distance. A return of 0 tells Read the block is done.
		/// </summary>
		private int InflateBlock(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (this.blockType == 9)
			{
				if (this.storedRemaining > 0)
				{
					int chunk = Math.Min(count, this.storedRemaining);
					chunk = this.reader.FillBuffer(buffer, offset, chunk);
					this.window.Write(buffer, offset, chunk);
					this.storedRemaining -= chunk;
					offset += chunk;
				}
			}
			else if (!this.endOfBlock)
			{
				if (this.matchLength > 0)
				{
					this.CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = Deflate.InflaterStream.DecodeSymbol(this.reader, this.trees.LiteralTree);
					this.endOfBlock = (symbol == 256);
					if (this.endOfBlock)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						this.window.WriteByte((byte)symbol);
						count--;
					}
					else if (symbol <= 285)
					{
						int length = Deflate.InflaterStream.ReadLength(this.reader, symbol);
						int distance = Deflate.InflaterStream.ReadDistance(this.reader, this.trees.DistanceTree);
						this.matchLength = length;
						this.matchDistance = distance;
						this.CopyMatch(buffer, ref offset, ref count);
					}
					// Once remaining space is 15384 or less, returns after one symbol; a Read of
					// 1024 bytes therefore gets one literal or match per call and loops for more.
					if (count <= 15384)
					{
						break;
					}
				}
			}
			this.blockEnd = this.reader.BitPosition;
			return offset - start;
		}
		/// <summary>
		/// Copies min(matchLength, count) bytes from matchDistance back and keeps the rest in
		/// matchLength. A distance shorter than the length repeats the fetched piece: distance 2
		/// and length 5 after AB writes AB, AB, A. Each piece is also appended to the window so
		/// later distances stay correct.
		/// </summary>
		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(this.matchLength, count);
			byte[] bytes = this.window.GetLastBytes(this.matchDistance, Math.Min(length, this.matchDistance));
			count -= length;
			this.matchLength -= length;
			while (length > bytes.Length)
			{
				Array.Copy(bytes, 0, buffer, offset, bytes.Length);
				offset += bytes.Length;
				length -= bytes.Length;
				this.window.Write(bytes, 0, bytes.Length);
			}
			Array.Copy(bytes, 0, buffer, offset, length);
			offset += length;
			this.window.Write(bytes, 0, length);
		}
		/// <summary>
		/// Reads and discards output; returns true only if all count bytes were produced before the
		/// stream finished.
		/// </summary>
		public bool SkipBytes(int count)
		{
			byte[] buffer = new byte[1024];
			while (count > 0)
			{
				int read;
				if ((read = this.Read(buffer, 0, Math.Min(1024, count))) <= 0)
				{
					break;
				}
				count -= read;
			}
			return count <= 0;
		}
		/// <summary>
		/// Reads and discards output until Read returns 0.
		/// </summary>
		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while (this.Read(buffer, 0, 1024) > 0)
			{
			}
		}
		/// <summary>
		/// Walks from the root, taking Right on a 1 bit and Left on a 0 bit, until it reaches a
		/// leaf, and returns that leaf's symbol.
		/// </summary>
		private static int DecodeSymbol(Deflate.BitReader reader, HuffmanNode node)
		{
			while (node != null && !node.IsLeaf)
			{
				if (reader.ReadBits(1) > 0)
				{
					node = node.Right;
				}
				else
				{
					node = node.Left;
				}
			}
			return node.Symbol;
		}
		/// <summary>
		/// Adds extraBits more stream bits to the length that ja.cwb yields for symbol.
		/// </summary>
		private static int ReadLength(Deflate.BitReader reader, int symbol)
		{
			int length;
			int extraBits;
			ja.cwb(symbol, out length, out extraBits);
			if (extraBits > 0)
			{
				return length + reader.ReadBits(extraBits);
			}
			return length;
		}
		/// <summary>
		/// Decodes a distance code with tree, then adds ReadBits(ja.cvt[code]) to ja.cvs[code] when
		/// that count is positive.
		/// </summary>
		private static int ReadDistance(Deflate.BitReader reader, HuffmanNode tree)
		{
			int code = Deflate.InflaterStream.DecodeSymbol(reader, tree);
			int distance = ja.cvs[code];
			int extraBits = ja.cvt[code];
			if (extraBits <= 0)
			{
				return distance;
			}
			return distance + reader.ReadBits(extraBits);
		}
		/// <summary>
		/// Reads 5 bits + 257 literal codes, 5 bits + 1 distance codes and 4 bits + 4 code-length
		/// entries. The code-length entries are 3 bits each, placed in the slot order of ja.cvp,
		/// and unread slots stay 0. One run of lengths covers both alphabets: the first
		/// literalCount go to literalCodes and the rest to distanceCodes, each in Point.Y.
		/// </summary>
		private void ReadDynamicTrees(Deflate.BitReader reader, out Point[] literalCodes, out Point[] distanceCodes)
		{
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = ja.cvp;
			int[] codeLengths = new int[19];
			for (int k = 0; k < codeLengthCount; k++)
			{
				codeLengths[order[k]] = reader.ReadBits(3);
			}
			Point[] codeLengthCodes = ja.cvw(codeLengths);
			HuffmanNode codeLengthTree = ja.cvz(codeLengthCodes);
			int[] lengths = Deflate.InflaterStream.ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
			literalCodes = new Point[literalCount];
			for (int k = 0; k < literalCount; k++)
			{
				literalCodes[k].Y = lengths[k];
			}
			ja.cvx(literalCodes);
			distanceCodes = new Point[distanceCount];
			for (int k = 0; k < distanceCount; k++)
			{
				distanceCodes[k].Y = lengths[k + literalCount];
			}
			ja.cvx(distanceCodes);
		}
		/// <summary>
		/// Symbols 0–15 are lengths, and 16 repeats the previous length 3–6 times. Symbols 17 and
		/// 18 leave 3–10 and 11–138 entries at zero, since a new array starts zeroed. Each branch
		/// advances index by its run minus one before the shared index++, so 17 with extra bits 2
		/// skips 5 entries.
		/// </summary>
		private static int[] ReadCodeLengths(Deflate.BitReader reader, HuffmanNode tree, int count)
		{
			int[] lengths = new int[count];
			int index = 0;
			while (index < count)
			{
				int symbol = Deflate.InflaterStream.DecodeSymbol(reader, tree);
				if (symbol < 16)
				{
					lengths[index] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int k = 0; k < repeat; k++)
					{
						lengths[index + k] = lengths[index - 1];
					}
					index += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					index += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					index += zeros - 1;
				}
				index++;
			}
			return lengths;
		}
	}
	/// <summary>
	/// Serves bits least-significant first from a buffer refilled one stream byte at a time.
	/// BitPosition counts bits read, skipped or taken as whole bytes.
	/// </summary>
	private sealed class BitReader
	{
		private uint bitBuffer;
		private int bitOffset;
		private int bitCount;
		private Stream stream;
		internal long BitPosition;
		internal BitReader(Stream input)
		{
			this.stream = input;
		}
		/// <summary>
		/// Refills whole bytes until count unread bits are available; at end of stream ReadByte
		/// returns -1 and the checked cast throws OverflowException.
		/// </summary>
		internal int ReadBits(int count)
		{
			this.BitPosition += (long)count;
			for (int needed = count - (this.bitCount - this.bitOffset); needed > 0; needed -= 8)
			{
				this.bitBuffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
				this.bitCount += 8;
			}
			int result = (int)(this.bitBuffer >> this.bitOffset) & ((1 << count) - 1);
			this.bitOffset += count;
			if (this.bitCount == this.bitOffset)
			{
				this.bitOffset = (this.bitCount = 0);
				this.bitBuffer = 0u;
			}
			else if (this.bitOffset >= 8)
			{
				this.bitBuffer >>= this.bitOffset;
				this.bitCount -= this.bitOffset;
				this.bitOffset = 0;
			}
			return result;
		}
		/// <summary>
		/// Drops every unread buffered bit, counting them in BitPosition.
		/// </summary>
		internal void AlignToByte()
		{
			if (this.bitCount != this.bitOffset)
			{
				this.BitPosition += (long)(this.bitCount - this.bitOffset);
			}
			this.bitCount = (this.bitOffset = 0);
			this.bitBuffer = 0u;
		}
		/// <summary>
		/// Reads straight from the stream, bypassing the bit buffer, so the buffer must be empty
		/// first; BitPosition grows by 8 per byte.
		/// </summary>
		internal int FillBuffer(byte[] buffer, int offset, int count)
		{
			int num = this.stream.Read(buffer, offset, count);
			this.BitPosition += (long)(num << 3);
			return num;
		}
	}
	/// <summary>
	/// Ring buffer of the last size bytes written; position is the next write slot and wraps to 0.
	/// </summary>
	private sealed class OutputWindow
	{
		private byte[] buffer;
		private int position;
		internal int size;
		internal long totalWritten;
		internal OutputWindow(int windowSize)
		{
			this.size = windowSize;
			this.buffer = new byte[windowSize];
		}
		internal void WriteByte(byte value)
		{
			this.buffer[this.position++] = value;
			if (this.position >= this.size)
			{
				this.position = 0;
			}
			this.totalWritten += 1L;
		}
		internal void Write(byte[] data, int offset, int count)
		{
			this.totalWritten += (long)count;
			if (count >= this.size)
			{
				Array.Copy(data, offset, this.buffer, 0, this.size);
				this.position = 0;
				return;
			}
			// Example: with size 10, position 8 and count 5, slots 8–9 and then 0–2 are filled,
			// leaving position at 3.
			if (this.position + count > this.size)
			{
				int firstPart = this.size - this.position;
				int secondPart = this.position + count - this.size;
				Array.Copy(data, offset, this.buffer, this.position, firstPart);
				Array.Copy(data, offset + firstPart, this.buffer, 0, secondPart);
				this.position = secondPart;
				return;
			}
			Array.Copy(data, offset, this.buffer, this.position, count);
			this.position += count;
			if (this.position == this.size)
			{
				this.position = 0;
			}
		}
		/// <summary>
		/// Returns count bytes starting distance bytes before position. If distance exceeds
		/// position, the start lies in the buffer's tail: size 10, position 3, distance 5 and count
		/// 4 copies slots 8–9 and then 0–1.
		/// </summary>
		internal byte[] GetLastBytes(int distance, int count)
		{
			byte[] array = new byte[count];
			if (this.position >= distance)
			{
				Array.Copy(this.buffer, this.position - distance, array, 0, count);
				return array;
			}
			int tail = distance - this.position;
			if (tail >= count)
			{
				Array.Copy(this.buffer, this.size - tail, array, 0, count);
				return array;
			}
			Array.Copy(this.buffer, this.size - tail, array, 0, tail);
			Array.Copy(this.buffer, 0, array, tail, count - tail);
			return array;
		}
	}
}
