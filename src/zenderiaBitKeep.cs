/*
 * Reinterprets the raw bits of a 32-bit value between uint and float through fields that share
 * offset 0, with short, int and per-byte views of the same four bytes.
 */
using System.Runtime.InteropServices;

namespace rhyme
{
	[StructLayout(LayoutKind.Explicit)]
	public struct zenderiaBitKeep
	{
		/// <summary>
		/// conv writes one field of this shared instance and reads another, so it keeps the last
		/// converted bits.
		/// </summary>
		public static zenderiaBitKeep instance = new zenderiaBitKeep();
		public static float conv(uint ui)
		{
			instance.ui = ui;
			return instance.f;
		}
		public static uint conv(float f)
		{
			instance.f = f;
			return instance.ui;
		}

		[FieldOffset(0)] public short	s;
		[FieldOffset(0)] public ushort	us;
		[FieldOffset(0)] public int		i;
		[FieldOffset(0)] public uint	ui;
		[FieldOffset(0)] public float	f;

		[FieldOffset(0)] public byte b0;
		[FieldOffset(1)] public byte b1;
		[FieldOffset(2)] public byte b2;
		[FieldOffset(3)] public byte b3;
	}
}
