/*
 * Approximates sine and cosine from a 256-entry table covering one full turn, with linear
 * interpolation between neighbouring entries. Init must run before Get, Sin or Cos, because they
 * index the tables without a null check; later calls to Init return at once.
 */
using UnityEngine;

namespace rhyme
{
//! @brief 三角関数２
public class zenderiaSinCos
{
	private static float[] ms_tbl0;
	private static float[] ms_tbl1;

	public static void Init()
	{
		// すでに初期化済みなら何もしない.
		if (ms_tbl0 != null) return;
		// 配列確保.
		ms_tbl0 = new float[256];
		ms_tbl1 = new float[256];
		// ワーク配列にsin値をセット.
		for (int i = 0; i < 256; i++) {
			ms_tbl0[i] = Mathf.Sin(i/256f * Mathf.PI*2);
		}
		// ワーク配列から補間値を計算.
		for (int i = 0; i < 256; i++) {
			// Each slope is the step to the next entry divided by 65536, so multiplying it by the
			// angle's low 16 bits gives that fraction of the step; entry 255 wraps to entry 0.
			ms_tbl1[i] = (ms_tbl0[(i+1)&255] - ms_tbl0[i])/65536; // 線形補間値.
		}
	}

	//! @brief rによるsinCosの取得
	//! @note rは0～2πだがそれ以外が入ってきたらから回しする
	public static void Get(float r, out float sin, out float cos)
	{
		// ２π＝１として基底ベクトルを変換.
		r = r*0.159155f - (int)r;
		// ２４bit値に変換.
		int r2 = (int)(r*(1 << 24)) & 0xffffff;
		// 下位１６ビットを補間用に取得.
		float r0 = r2 & 0xffff;
		// Example: for r = π/2 the scaled value is about 0.25 - 1 = -0.75, and the 24-bit mask
		// wraps it to 0x400000, so r2 becomes 64, a quarter turn; subtracting a whole number never
		// changes the index.
		r2 >>= 16;
		// cos値は90°ずらしたものを使用.
		int r1 = (r2+(1 << 6)) & 0xff;
		// テーブルの線形補間で求める.
		sin = ms_tbl0[r2] + ms_tbl1[r2]*r0;
		// Adding 64 entries, a quarter of 256, turns the sine lookup into cosine; Cos does the
		// same by adding 1 << 22 before the shift.
		cos = ms_tbl0[r1] + ms_tbl1[r1]*r0;
	}
	
	public static float Sin(float r)
	{
		// ２π＝１として基底ベクトルを変換.
		r = r*0.159155f - (int)r;
		// ２４bit値に変換.
		int r2 = (int)(r*(1 << 24)) & 0xffffff;
		// 下位１６ビットを補間用に取得.
		float r0 = r2 & 0xffff;
		r2 >>= 16;
		// テーブルの線形補間で求める.
		return ms_tbl0[r2] + ms_tbl1[r2]*r0;
	}

	public static float Cos(float r)
	{
		// ２π＝１として基底ベクトルを変換.
		r = r*0.159155f - (int)r;
		// ２４bit値に変換.
		int r2 = (int)(r*(1 << 24) + (1 << 22)) & 0xffffff;
		// 下位１６ビットを補間用に取得.
		float r0 = r2 & 0xffff;
		r2 >>= 16;
		// テーブルの線形補間で求める.
		return ms_tbl0[r2] + ms_tbl1[r2]*r0;
	}
}
}
 // rhyme
