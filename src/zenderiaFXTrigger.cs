using UnityEngine;

namespace rhyme
{
//! @brief 指定タイミングに起動されるトリガー機能のベースクラス
public abstract class zenderiaFXTrigger
{
	//! @brief 設定情報の取得
	public virtual void SetParam(zenderiaMemReader r)
	{
	}

	public virtual void Init(zenderiaFXPlug plug)
	{
	}

	public virtual void Update(zenderiaFXPlug plug, float ratio)
	{
	}

    public virtual void OnLooped(float loop_start_rate)
    {
    }

	/// <summary>
	/// Only zenderiaFXSoundTrigger is given back to a pool; other trigger types are just set to
	/// null.
	/// </summary>
	public static void ReleasePool(ref zenderiaFXTrigger trigger)
	{
		if (trigger == null) return;
		
		if (trigger as zenderiaFXSoundTrigger != null) {
			zenderiaFXSoundTrigger	obj = trigger as zenderiaFXSoundTrigger;
			zenderiaTPool<zenderiaFXSoundTrigger>.Release(ref obj);
		}
		trigger = null;
	}
}

//! @brief サウンド再生を担当するトリガー
public class zenderiaFXSoundTrigger : zenderiaFXTrigger
{
	//! @brief 設定情報の取得
	public override void SetParam(zenderiaMemReader r)
	{
		m_info_top = r.popUInt();
		m_info_num = r.popUInt();
		// SetParam sets the last ratio to 0, but Init sets it to -1, so a sound at ratio 0 still
		// plays once Init has run.
		m_last_ratio = 0;
	}

	public override void Init(zenderiaFXPlug plug)
	{
		m_last_ratio = -1;
	}

	//! @brief タイミングになったら音を再生する
	public override void Update(zenderiaFXPlug plug, float ratio)
	{
		// Sounds fire once for each ratio interval; the same ratio given again does nothing.
		if (m_last_ratio == ratio) return;
		
		if (ratio < 0) return;

		// 0フレーム目などを直接登録した際にTopフレームをスキップしないための対応。
		if (m_last_ratio > ratio) {
			m_last_ratio = -1f;
		}

		// 登録されているサウンド情報のリストを取得.
		zenderiaList<zenderiaFXSoundInfo>	info_list = plug.GetFx().GetSoundInfoList();
		if (info_list == null || info_list.size == 0) {
			return;
		}

		// 取得したリストの全てを参照して再生タイミングのものを再生.
		for (uint i = m_info_top, e = m_info_top+m_info_num;
			i < e; i++) {
		
			// m_info_top and m_info_num pick a slice of the effect's sound list; the slice has to
			// fit inside info_list.
			zenderiaFXSoundInfo	info = info_list[(int)i];
		
			// The interval is open at the last ratio and closed at the current one, so a sound
			// sitting on a boundary plays only once.
			if (m_last_ratio < info.ratio && info.ratio <= ratio)
			{
				// この間のはずの物があったので再生.
				Play(info, plug);
			}
		}
		
		m_last_ratio = ratio;
	}

    // ループしたのでサウンド発令フラグを元に戻す
	public override void OnLooped(float loop_start_rate)
	{
		// Set just below the loop start so a sound placed exactly at loop_start_rate plays again.
		// float.Epsilon would be lost in the subtraction, so a small ratio step is taken.
		m_last_ratio	= loop_start_rate - 0.0001f;
	}
	
	// 指定したサウンド情報を元にしてサウンドを再生する.
	private void Play(zenderiaFXSoundInfo info, zenderiaFXPlug plug)
	{
		if (zenderiaFXManager.PlaySoundDelegate != null) {
			// When a PlaySoundDelegate is set, the game handles playback itself and no AudioSource
			// is created here.
			zenderiaFXManager.PlaySoundDelegate(plug.GetFx(), info);
		} else {
			AudioSource	source = info.audio_source;
			if (source == null) {
				// 再生初回なのでオーディオソースを作成 & 初期化をおこなう.
				AudioClip	clip = zenderiaFXManager.GetAudioClip(info.clip_name);
				// A clip that cannot be found skips this playback; the clip is looked up again on
				// the next trigger.
				if (clip == null) return;

				source = info.CreateAudioSource(plug.GetFx(), clip);
				if (zenderiaFXManager.InitSoundDelegate != null) {
					zenderiaFXManager.InitSoundDelegate(plug.GetFx(), info);
				}
			}

			if (source != null) {
				source.Play();
			}	
		}
	}
	
	uint	m_info_top;
	uint	m_info_num;
	float	m_last_ratio;
}
}
 // rhyme
