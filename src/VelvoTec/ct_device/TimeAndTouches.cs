/*
 * Owns an unmanaged block of 16-byte touch records, obtained from Module1.AllocateBlock, together
 * with a performance-counter value. Dispose frees the block through Module1.FreeMemoryBlock.
 */
namespace ct_device;

using System;

public class TimeAndTouches : IDisposable
{
	private long m_PerfCounter;

	private unsafe OneTouch* m_Touches;

	public unsafe TimeAndTouches(ushort p_nMax)
	{
        // Each record takes 16 bytes. The parameterless constructor allocates 160 bytes, which is
        // 10 records.
        this.m_Touches = (OneTouch*)Module1.AllocateBlock((uint)(p_nMax * 16));
        ClearFirstTouch();
        this.m_PerfCounter = 0L;
	}

	public unsafe TimeAndTouches()
	{
        this.m_Touches = (OneTouch*)Module1.AllocateBlock(160u);
        ClearFirstTouch();
        this.m_PerfCounter = 0L;
	}

    /// <summary>
    /// Zeroes only the first record's fields at offsets 0 to 13. Bytes 14 and 15 and every later
    /// record are not written.
    /// </summary>
    private unsafe void ClearFirstTouch()
	{
		byte* touch = (byte*)this.m_Touches;
		*(sbyte*)(touch + 13) = 0;
		*(short*)(touch + 10) = 0;
		*(float*)touch = 0f;
		*(float*)(touch + 4) = 0f;
		*(short*)(touch + 8) = 0;
		*(sbyte*)(touch + 12) = 0;
	}

    private unsafe void FreeTouches()
	{
		Module1.FreeMemoryBlock((void*)this.m_Touches);
	}

    public long PerfCounter
	{
		get
		{
			return this.m_PerfCounter;
		}
		set
		{
			this.m_PerfCounter = value;
		}
	}

	public unsafe OneTouch* touches
	{
		get
		{
			return this.m_Touches;
		}
		// Swaps the pointer without freeing the old block. Dispose frees whichever block is held
		// at that time.
		set
		{
			this.m_Touches = value;
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
            this.FreeTouches();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
