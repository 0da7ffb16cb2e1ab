/*
 * Owns an unmanaged array of 16-byte touch records with a capacity of nMax and an in-use count of
 * nTotal. Assign copies another container's records, Resize replaces the block, and Dispose frees
 * it.
 */
namespace ct_device;

using System;

public class TouchesContainer : IDisposable
{
	private byte m_nTotal;

	private byte m_nMax;

    private unsafe OneTouch* m_Touches;

	public unsafe TouchesContainer(byte p_nMax)
	{
        this.m_Touches = (OneTouch*)Module1.AllocateBlock((uint)(p_nMax * 16));
        this.m_nMax = p_nMax;
	}

	public unsafe TouchesContainer()
	{
        this.m_Touches = (OneTouch*)Module1.AllocateBlock(10 * 16);
		this.m_nMax = 10;
	}

    private unsafe void FreeTouches()
	{
		if (this.m_Touches != null)
		{
			Module1.FreeMemoryBlock((void*)this.m_Touches);
		}
	}

	public unsafe void Assign(TouchesContainer p_TouchesContainer)
	{
		// nTotal is copied as is, even when it exceeds this container's nMax.
		this.m_nTotal = p_TouchesContainer.m_nTotal;
		// Copies only as many records as both containers hold. With 10 here and 5 in the source,
		// records 5 to 9 keep their old bytes.
		for (int num = 0; num < (int)this.m_nMax && num < (int)p_TouchesContainer.m_nMax; num++)
		{
			byte* target = (byte*)this.m_Touches + num * 16;
			byte* source = (byte*)p_TouchesContainer.m_Touches + num * 16;
			// Copies bytes 0 to 13 of each record field by field. Bytes 14 and 15 are not copied.
			target[13] = source[13];
			*(ushort*)(target + 10) = *(ushort*)(source + 10);
			*(float*)target = *(float*)source;
			*(float*)(target + 4) = *(float*)(source + 4);
			*(ushort*)(target + 8) = *(ushort*)(source + 8);
			target[12] = source[12];
		}
	}

	public unsafe void Resize(byte p_nMax)
	{
        // The old records are discarded, not carried over, and nTotal is left unchanged.
        Module1.FreeMemoryBlock((void*)this.m_Touches);
        if (p_nMax > 0)
		{
            this.m_Touches = (OneTouch*)Module1.AllocateBlock((uint)(p_nMax * 16));
            this.m_nMax = p_nMax;
		}
		else
		{
            // A size of 0 falls back to the default of 10 records.
            this.m_Touches = (OneTouch*)Module1.AllocateBlock(160u);
            this.m_nMax = 10;
        }
    }

    public byte nTotal
	{
		get
		{
			return this.m_nTotal;
		}
		set
		{
			this.m_nTotal = value;
		}
	}

	public byte nMax
	{
		get
		{
			return this.m_nMax;
		}
		set
		{
			// Changes only the stored count; the block is not reallocated.
			this.m_nMax = value;
		}
	}

	public unsafe OneTouch* touches
	{
		get
		{
			return this.m_Touches;
		}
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
