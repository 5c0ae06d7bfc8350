/*
 * Holds one sound's playback settings, which zenderiaFXSoundTrigger reads from the effect's list;
 * ratio places the sound on the effect's timeline. CreateAudioSource turns the remaining settings
 * into an AudioSource on the effect's GameObject, and Clear zeroes every field.
 */
using UnityEngine;

namespace rhyme
{
//! @brief 演出での再生音情報
public class zenderiaFXSoundInfo
{
	//! @brief 音情報のタイプ
	public enum SOUNDTYPE
	{
		/// <summary>
		/// Numbering starts at 1, so the 0 that Clear writes into type matches no member.
		/// </summary>
		ST_2D = 1,
		ST_3D,
	}
	
	public int					id;					//!< 再生タイミングで音を制御するためのID
	public float				ratio;				//!< 演出フレームの時間軸指定
	public SOUNDTYPE			type;				//!< 2D,3Dの指定
	public bool					loop;				//!< ループさせるか
	public float				volume;				//!< 再生時のボリューム
	public float				distance_min;		//!< サウンドリスナーとの距離の最小値(1未満に変更した場合はどこで聞いてもほとんど変わらなくなります)
	public float				distance_max;		//!< サウンドリスナーとの距離の最大値
	public string				clip_name;			//!< オーディオクリップ名
	public AudioSource			audio_source;		//!< 演出内部で作成したオーディオソース
	public object				user_data;			//!< ユーザー任意データのポインタ
	
    public void Clear()
    {
        id = 0;
        ratio = 0f;
        type = 0;
        loop = false;
        volume = 0f;
        distance_min = 0f;
        distance_max = 0f;
        clip_name = null;
        audio_source = null;
        user_data = null;
    }

    //! @brief 演出（zenderiaFX）内にAudioSourceを作成し、AudioClipに配置し、演出のボリュームを設定する。
    //! @note ゲーム毎のサウンド再生要件については、リソースの読み込みの方法の差異もあり個別に対応して下さい。
	public AudioSource CreateAudioSource(zenderiaFX fx, AudioClip clip)
	{
		if (clip == null) return null;
		// The old source is destroyed first so repeated calls do not stack AudioSource components
		// on the effect.
		if (audio_source != null) {
			GameObject.Destroy(audio_source);
		}
		// オーディオソースを追加.
		audio_source = fx.gameObject.AddComponent<AudioSource>();
		if (audio_source == null) return null;
		// オーディオソースにクリップを設定.
		audio_source.clip = clip;
		// ループ設定.
		audio_source.loop = loop;
		audio_source.volume = volume;
		audio_source.playOnAwake = false; // 立ち上がり時には読まないようにOFF.
		// When both distances are 0 the AudioSource keeps its own default range.
		if (distance_min != 0 || distance_max != 0) {
			audio_source.minDistance = distance_min;
			audio_source.maxDistance = distance_max;
		}
		return audio_source;
	}
}
}
 // rhyme
