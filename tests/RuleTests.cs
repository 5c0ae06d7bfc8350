/*
 * Checks the building blocks under the effects: key animation values, the list and pool types,
 * rejection of broken effect files, the rotation and frustum helpers, and the xorshift generator.
 * Key params are written with Rec, read back through zenderiaMemReader and evaluated by
 * zenderiaFX4KeyAnimValue. The pools are reached through static members per type, so the pool test
 * clears its pool and resets the limit it changed.
 */
using System;
using rhyme;
using UnityEngine;
using Xunit;
using T = rhyme.zenderiaFXBinary.DATA_TYPE;

namespace rhyme.Tests
{
	// The rules the effects rest on.
	public class RuleTests : FxTest
	{
		/// <summary>
		/// Writes a record with the given builder, reads it back through a memory reader and lets
		/// Param.Init parse it from there.
		/// </summary>
		private static zenderiaFX4KeyAnimValue.Param Param(Func<Rec, Rec> write)
		{
			var r = new zenderiaMemReader();
			r.SetData(write(new Rec()).Bytes());
			var param = new zenderiaFX4KeyAnimValue.Param();
			param.Init(r);
			return param;
		}

		/// <summary>
		/// Shared by every Value call; it only makes a difference for params with a random range.
		/// </summary>
		private static readonly zenderiaXorShift RAND = new zenderiaXorShift();

		/// <summary>
		/// Evaluates a param into one float with a fresh evaluator; frame is what a looping param
		/// reads in place of ratio.
		/// </summary>
		private static float Value(zenderiaFX4KeyAnimValue.Param param, float ratio, float frame = 0)
		{
			float v;
			new zenderiaFX4KeyAnimValue().GetValue(out v, param, ratio, frame, RAND);
			return v;
		}

		private static void Near(float expected, float actual)
		{
			// Allows 0.001 on either side.
			Assert.InRange(actual, expected - 0.001f, expected + 0.001f);
		}

		/// <summary>
		/// Three keys, 0, 10 and 40, with the given easing byte first.
		/// </summary>
		private static zenderiaFX4KeyAnimValue.Param ThreeKeys(byte easing)
		{
			return Param(r => r.Keyed(0, 3, 1, 0, 0, 0, new byte[] { easing, 0, 0 }, new float[] { 0.25f, 0 }, new float[] { 0, 10, 40 }));
		}

		[Fact]
		public void KeyedValuesFindTheirKeysEaseLoopAndSpreadAtRandom()
		{
			var linear = ThreeKeys(0);
			// The asserts place the keys at ratios 0, 0.25 and 1. Ratio 0.1 is 0.4 of the way to
			// 10, giving 4, and 0.5 is a third of the way from 10 to 40, giving 20; 1.5 is past
			// the end and gives 40.
			Assert.Equal(4, Value(linear, 0.1f), 4);
			Assert.Equal(20, Value(linear, 0.5f), 4);
			Assert.Equal(40, Value(linear, 1.5f), 4);
			// Ratio 0.2 is still inside the first segment, and easing 1 gives the first key. Ratio
			// 0.125 is half of that segment: easing 2 gives a quarter of the rise, 2.5, and easing
			// 3 three quarters, 7.5.
			Assert.Equal(0, Value(ThreeKeys(1), 0.2f), 4);
			Assert.Equal(2.5f, Value(ThreeKeys(2), 0.125f), 4);
			Assert.Equal(7.5f, Value(ThreeKeys(3), 0.125f), 4);

			// loop 60: frame 150 is half a cycle, whatever ratio is given.
			var looped = Param(r => r.Keyed(60, 2, 1, 0, 0, 0, new byte[3], new float[2], new float[] { 0, 10 }));
			// 150 less two cycles of 60 leaves 30, half of 60, so the value is midway between 0
			// and 10.
			Assert.Equal(5, Value(looped, 0.9f, 150), 4);

			// One key with a random range: added around the value, or taken off it as a share.
			var added = Param(r => r.Keyed(0, 1, 1, 1, 0, 0, new byte[3], new float[2], new float[] { 10, 2 }));
			var scaled = Param(r => r.Keyed(0, 1, 1, 1, 0, 1, new byte[3], new float[2], new float[] { 10, 0.5f }));
			// Three values, 1, 2 and 3, with one range of 5: x and z must move by the same amount,
			// and y stays within 2 plus or minus 5.
			var shared = Param(r => r.Keyed(0, 1, 3, 1, 1, 0, new byte[3], new float[2], new float[] { 1, 2, 3, 5 }));
			var calc = new zenderiaFX4KeyAnimValue();
			var rand = new zenderiaXorShift();
			bool moved = false;
			for (int i = 0; i < 50; i++) {
				float a = Value(added, 0), s = Value(scaled, 0);
				// Added: 10 with a range of 2 stays in 8 to 12. Scaled: a share of up to 0.5 taken
				// off 10 stays in 5 to 10.
				Assert.InRange(a, 8, 12);
				Assert.InRange(s, 5, 10);
				// Two calls in a row that differ at least once in 50 show that the shared
				// generator moves on between calls.
				moved |= a != Value(added, 0);
				Vector3 v;
				calc.GetValue(out v, shared, 0, 0, rand);
				Assert.Equal(v.x - 1, v.z - 3, 4);
				Assert.InRange(v.y, -3, 7);
			}
			Assert.True(moved);

			// Without a work buffer each component skips its own unshared ranges and takes its keys.
			Vector3 keys, key;
			calc.GetValue(out keys, Param(r => r.Keyed(0, 2, 3, 1, 0, 0, new byte[3], new float[2], new float[] { 0, 10, 1, 1, 20, 30, 1, 1, 40, 50, 1, 1 })), 0.5f, 0, (zenderiaFX4KeyAnimValue.WorkAccess)null);
			// Each component's block is its two keys then its two range values, so ratio 0.5 lands
			// midway in each: 5, 25 and 45.
			Assert.Equal(new Vector3(5, 25, 45), keys);
			calc.GetValue(out key, Param(r => r.Keyed(0, 1, 3, 1, 0, 0, new byte[3], new float[2], new float[] { 1, 9, 2, 9, 3, 9 })), 0, 0, (zenderiaFX4KeyAnimValue.WorkAccess)null);
			// With one key, each block is a key then a range (1 9, 2 9, 3 9), and only the keys
			// come out.
			Assert.Equal(new Vector3(1, 2, 3), key);
		}

		[Fact]
		public void ListsGrowRemoveInPlaceAndPoolsPickBestFitsAndKeepTheirLimit()
		{
			var list = new zenderiaList<int>();
			for (int i = 0; i < 40; i++) list.Add(i);
			// Forty adds leave a capacity of 64.
			Assert.Equal(64, list.Capacity);
			list.RemoveAt(0);
			// An index past the end removes nothing: after three remove calls the size is 38, not
			// 37.
			list.RemoveAt(100);
			list.Remove(39);
			Assert.Equal(38, list.size);
			Assert.Equal(1, list[0]);
			Assert.Equal(38, list.Last());
			// Removing 39, which sits at index 38 after the shift, clears its slot back to the
			// default 0.
			Assert.Equal(0, list.buffer[38]);

			var small = new zenderiaList<long>(8);
			var big = new zenderiaList<long>(64);
			var exact = new zenderiaList<long>(16);
			zenderiaTListPool<zenderiaList<long>>.Release(ref big);
			zenderiaTListPool<zenderiaList<long>>.Release(ref small);
			zenderiaTListPool<zenderiaList<long>>.Release(ref exact);
			// From capacities 64, 8 and 16, a request for 10 takes the smallest that fits, 16, and
			// true sets its size to 10.
			var got = zenderiaTListPool<zenderiaList<long>>.Get(10, true);
			Assert.Equal(16, got.Capacity);
			Assert.Equal(10, got.size);
			Assert.Equal(64, zenderiaTListPool<zenderiaList<long>>.GetSame(64, false).Capacity);
			// GetSame takes only an equal capacity: 64 is found, 12 is not and comes back new, so
			// only the list of 8 stays pooled.
			Assert.Equal(12, zenderiaTListPool<zenderiaList<long>>.GetSame(12, false).Capacity);
			Assert.Equal(1, zenderiaTListPool<zenderiaList<long>>.poolCount);
			// The pool is static, so what this test put in is cleared.
			zenderiaTListPool<zenderiaList<long>>.Clear();

			zenderiaTPool<zenderiaList<short>>.poolCountLimit = 2;
			var first = new zenderiaList<short>(1);
			var second = new zenderiaList<short>(2);
			var third = new zenderiaList<short>(3);
			zenderiaTPool<zenderiaList<short>>.Release(ref first);
			zenderiaTPool<zenderiaList<short>>.Release(ref second);
			zenderiaTPool<zenderiaList<short>>.Release(ref third);
			// With a limit of 2, the third release leaves two entries; Get hands back 3 then 2, so
			// the list of capacity 1 is the one dropped.
			Assert.Equal(2, zenderiaTPool<zenderiaList<short>>.poolCount);
			Assert.Equal(3, zenderiaTPool<zenderiaList<short>>.Get().Capacity);
			Assert.Equal(2, zenderiaTPool<zenderiaList<short>>.Get().Capacity);
			// Set back so that the static limit does not carry over.
			zenderiaTPool<zenderiaList<short>>.poolCountLimit = 0;
		}

		[Fact]
		public void BrokenFilesGiveNoPlugsAndDrawNothing()
		{
			// The broken inputs are this valid file with its first byte zeroed, and files with an
			// unknown tag in a plug, END in a plug, or a WORK tag written in place of a plug.
			byte[] good = Effect.File(30, 1, r => r.Plug(0, 30, p => p.Sprite(1, 1)));
			byte[] bad_signature = (byte[])good.Clone();
			bad_signature[0] = 0;
			byte[][] broken = {
				bad_signature,
				Effect.File(30, 1, r => r.Plug(0, 30, p => p.Tag((T)12345))),
				Effect.File(30, 1, r => r.Plug(0, 30, p => p.Tag(T.END))),
				Effect.File(30, 1, r => r.Tag(T.WORK)),
			};
			foreach (var bytes in broken) {
				var fx = Play(bytes);
				Run(2);
				Assert.Null(fx.GetPlugs());
				Assert.Equal(0, Draws);
				// Cleared so that the next input plays alone.
				zenderiaFXManager.DeleteAll();
			}

			// An unknown record in the data tables ends them; the tables before it stay.
			var r2 = new Rec();
			r2.Tag(T.DATA).Tag(T.DATA_SHADER_NAMES, 1).Str("kept").Tag((T)23456);
			var reader = new zenderiaMemReader();
			var probe = new GameObject().AddComponent<TableProbe>();
			reader.SetData(r2.Bytes());
			probe.Read(reader);
			// The shader table read before the unknown tag is kept, and the texture table, never
			// reached, stays null.
			Assert.Equal("kept", probe.GetShaderNameList()[0]);
			Assert.Null(probe.GetTextureNameList());
			UnityEngine.Object.DestroyImmediate(probe.gameObject);
		}

		/// <summary>
		/// Exposes the protected ParseData so that the data tables can be read without a whole
		/// file.
		/// </summary>
		private class TableProbe : zenderiaFXBinary
		{
			public void Read(zenderiaMemReader r) { ParseData(r); }
		}

		[Fact]
		public void QuaternionMatrixAndFrustumHelpersAgree()
		{
			zenderiaSinCos.Init();
			// The angles include negative ones and ones near PI, not only small turns.
			float[][] angles = { new[] { 0.3f, 0.2f, 0.1f }, new[] { 2.5f, -1.2f, 3.0f }, new[] { -3.0f, 1.4f, -2.2f }, new[] { 3.1f, 0.1f, 0.2f } };
			foreach (var a in angles) {
				var v = new Vector3(0.3f, -1.2f, 2.0f);
				var expected = v;
				// RotateZXY is the reference; the matrix result, the quaternion result and the
				// quaternion-built matrix result must each match it within 0.001.
				zenderiaUtil.RotateZXY(ref expected, a[0], a[1], a[2]);

				var m = new zenderiaMatrix3x3();
				m.FromZXY(a[0], a[1], a[2]);
				Vector3 by_matrix = v;
				m.GetRotate(out by_matrix, ref by_matrix);

				Quaternion q;
				zenderiaUtil.QuaternionZXY(out q, a[0], a[1], a[2]);
				Vector3 by_quaternion;
				zenderiaUtil.QuaternionRotate(out by_quaternion, ref v, ref q);
				var mq = new zenderiaMatrix3x3(ref q);
				Vector3 by_quaternion_matrix;
				mq.GetRotate(out by_quaternion_matrix, ref v);

				Vector3 up, right, forward, m_up, m_forward;
				zenderiaUtil.QuaternionRightUp(out right, out up, ref q);
				zenderiaUtil.QuaternionForward(out forward, ref q);
				m.Up(out m_up);
				m.Forward(out m_forward);
				foreach (var w in new[] { by_matrix, by_quaternion, by_quaternion_matrix }) {
					Near(expected.x, w.x);
					Near(expected.y, w.y);
					Near(expected.z, w.z);
				}
				// Of the axis vectors, only up.x and forward.z are compared between the two forms.
				Near(m_up.x, up.x);
				Near(m_forward.z, forward.z);
			}

			// q0 becomes q1 * q0: q0's turn first, then q1's.
			Quaternion qa, qb;
			zenderiaUtil.QuaternionZXY(out qa, Mathf.PI / 2, 0, 0);
			zenderiaUtil.QuaternionZXY(out qb, 0, Mathf.PI / 2, 0);
			Quaternion both = qa;
			zenderiaUtil.QuaternionMul(ref both, ref qb);
			var x = new Vector3(1, 0, 0);
			Vector3 step, twice, once;
			zenderiaUtil.QuaternionRotate(out step, ref x, ref qa);
			zenderiaUtil.QuaternionRotate(out twice, ref step, ref qb);
			zenderiaUtil.QuaternionRotate(out once, ref x, ref both);
			// Rotating by qa and then qb one at a time must match a single rotation by the
			// product.
			Near(twice.z, once.z);
			Near(twice.y, once.y);

			// A turn about z past 120 degrees, the same either way.
			Quaternion qz;
			zenderiaUtil.QuaternionZ(out qz, 2.5f);
			zenderiaUtil.QuaternionZXY(out qa, 2.5f, 0, 0);
			zenderiaUtil.QuaternionRotate(out once, ref x, ref qz);
			zenderiaUtil.QuaternionRotate(out step, ref x, ref qa);
			Near(step.x, once.x);
			Near(step.y, once.y);

			// Vectors longer than the int range squared still come out unit length.
			Near(1, zenderiaUtil.Normalize(new Vector3(50000, 0, 0)).x);

			var planes = new Plane[6];
			foreach (bool ortho in new[] { false, true }) {
				camera.orthographic = ortho;
				// A quarter turn about y, used in both projections.
				camera.transform.rotation = new Quaternion(0, Mathf.Sin(Mathf.PI / 4), 0, Mathf.Sin(Mathf.PI / 4));
				zenderiaUtil.CalculateFrustumPlanes(camera, ref planes);
				// Points are taken 5 along the camera's forward and back from (0,0,-10). The one
				// ahead must be inside all six planes, the one behind outside at least one of them
				// and the near plane, and a point 500 to the left outside the left plane.
				var ahead = new Vector3(0, 0, -10) + camera.transform.forward * 5;
				var behind = new Vector3(0, 0, -10) - camera.transform.forward * 5;
				Assert.All(planes, p => Assert.True(p.GetDistanceToPoint(ahead) > 0));
				Assert.Contains(planes, p => p.GetDistanceToPoint(behind) < 0);
				Assert.True(planes[(int)FRUSTUM_PLANE.NEAR].GetDistanceToPoint(behind) < 0);
				Assert.True(planes[(int)FRUSTUM_PLANE.LEFT].GetDistanceToPoint(ahead - camera.transform.right * 500) < 0);
			}
		}

		[Fact]
		public void XorShiftStaysInItsRangesAndDoesNotStickAfterSeedZero()
		{
			var rand = new zenderiaXorShift();
			// Reset must restart the sequence at the same first value.
			uint first = rand.GetUIntMax();
			rand.Reset();
			Assert.Equal(first, rand.GetUIntMax());

			// Seed 0 must not leave the state stuck: more than 190 of the 200 values must differ.
			rand.SetSeed(0);
			var seen = new System.Collections.Generic.HashSet<uint>();
			for (int i = 0; i < 200; i++) {
				seen.Add(rand.GetUIntMax());
				// GetUInt(6) stays in 0 to 5, the float calls in 0 to 1 or 0 to their argument,
				// and the symmetric ones within plus or minus 1 or their argument.
				Assert.InRange(rand.GetUInt(6), 0u, 5u);
				Assert.InRange(rand.GetFloat(), 0f, 1f);
				Assert.InRange(rand.GetFloat(3), 0f, 3f);
				Assert.InRange(rand.GetFloatSymmetry(), -1f, 1f);
				Assert.InRange(rand.GetFloatSymmetry(2), -2f, 2f);
			}
			Assert.True(seen.Count > 190);
		}
	}
}
