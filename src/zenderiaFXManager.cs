/*
 * Acts as the static hub for the effect system: it holds global playback settings, the shared list
 * of live effects and a string-keyed material cache, and it builds effects by name. Create looks
 * up a component type in the eel namespace and, failing that, adds a zenderiaFXBinary component
 * fed a TextAsset of the same name; it then names the object and registers it in FxList, and
 * OneShot wraps this for one-off placement. Each resource getter asks its static delegate first
 * and falls back to Resources.Load or Shader.Find when the delegate is unset or returns null, so
 * delegates must be assigned before effects load for them to apply. ClearPoolObjects and
 * DumpPoolInfo empty and report the zenderiaTPool pools.
 */
using UnityEngine;
using System.Text;

namespace rhyme
{
//! @file zenderiaFXManager.cs
//! @brief zenderiaFXManager.csファイル
//! @version 1.00
//! @date 2012/04/01

//! @brief zenderiaFX共通クラス
//! @note MonoBehaviourに依存する機能はrymFXクラスやGameObjから、MonoBehaviourに依存しないものはこのクラスに実装するようにしてます。
public class zenderiaFXManager
{
	//! @brief フレーム再生レート
	//! @note ゲーム側で演出の再生レートを指定したい場合に外部から変更してください。
	public static float	MasterPlayRate	= 1f;
	//! @brief フレーム再生レート指定フラグ
	//! @note zenderiaFXオブジェクトの再生を止めたい場合に外部から変更してください。\
	//! zenderiaFXオブジェクト上でも操作可能です。
	public static int	MasterStopFlags	= 0;
	//! @brief 非表示指定フラグ
	//! @note zenderiaFXオブジェクトを見えなくしたい場合に外部から変更してください。\
	//! zenderiaFXオブジェクト上でも操作可能です。
	public static int	MasterInvisibleFlags = 0;
	//! @brief マスターカメラの配列
	//! @note zenderia_fxが利用するカメラを複数登録可能。\
	//! 未登録の場合、Camera.mainで表示カメラを取得する。\
	//! ビルボード、センターアンカーモード利用時など、\
	//! zenderiaFXのオブジェクトに影響を与える。
	public static Camera[]	MasterCameras = null;
	//! @brief 頂点カラー
	//! @note ゲーム側のfxスクリプトの頂点カラーに加算として乗算表示します。
	public static Color		MasterColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	//! @brief パーティクルのAABB
	//! @note パーティクル初期化時に登録してください。\
	//! レンダリング時のカリング判定などに利用します。
	public static Bounds	MeshBounds = new Bounds(Vector3.zero, new Vector3(10f, 10f, 10f));
	//! @brief カリングに利用するカメラ
	//! @note カリングを行う場合はGameMain側で設定して下さい
	public static Camera	TargetCamera = null;
	//! @brief 演出オブジェクトのリスト
	//! @note 演出の一元管理に利用。\
	//! 画面に表示されていない演出も含むため、表示物の取りこぼしに注意が必要。
	public static zenderiaList<zenderiaFX>	FxList = new zenderiaList<zenderiaFX>();
	//! @brief 演出オブジェクト数
	//! @note 演出の数
	public static int				FxNum = 0;
	//! @brief 演出ID
	//! @note 演出に個別に振っているユニークなID
	public static int				FxID = 0;
	//! @brief 演出で使われているマテリアルのキャッシュ
	//! @note 同じまてりある、シェーダ、テクスチャの組み合わせは\
	//! Mesh生成の際に呼び出す都度取得せず他の演出と共有する。
	public static zenderiaFXMaterialCache MaterialCache = new zenderiaFXMaterialCache();
	/// <summary>
	/// When false, GetMaterial neither looks up nor stores materials, so every call that gets past
	/// GetMaterialDelegate builds a new Material.
	/// </summary>
	public static bool EnableMaterialCache = true;
	//! @brief 演出で使われているオブジェクト作成時にときスタンプチェックを行うか
	//! @note zenderiaFXのデバッグなどの理由により\
	//! fx.txtの更新日時でFxData作成を行うかどうかのフラグ。\
	//! 実機などでは読み込みを抑制するためEnableCheckTimestampをfalseにする。
	public static bool EnableCheckTimestamp = true;
	//! @brief zenderiaFXのログ出力をするか
	//! @brief zenderiaFXのログ出力をするかしないか
	//! @note trueにするとLog関数などで実行に時間のかかるログ出力を行います。\
	//! falseにするとLog出力を行いません。
	public static bool EnableLog = true;
	//! @brief 中間バッファ用のStringBuilder
	//! @note ログ処理やテンプレート引数生成時の連結処理に利用するStringBuilder\
	//! 文字列の連結にはStringBuilderを使って下さい。
	private static StringBuilder ms_sb = new StringBuilder(128);

	/// <summary>
	/// Writes only when EnableLog is true and the player is a development build; otherwise both Log
	/// and LogError return at once, though the caller has already built the string argument.
	/// </summary>
	public static void Log(string str)
	{
		if (!EnableLog || !Debug.isDebugBuild) return;
		Debug.Log(str);
	}
	public static void LogError(string str)
	{
		if (!EnableLog || !Debug.isDebugBuild) return;
		Debug.LogError(str);
	}

	//! @brief Pool領域に貯めているインスタンスをクリアする
	//! @note zenderiaFX系のリソースProLikeシーンからの抜け際に.
	public static void ClearPoolObjects()
	{
		//< Common.
		zenderiaTPool<zenderiaXorShift>.Clear();

		//< zenderiaFXParticle2.
		zenderiaTPool<zenderiaFXParticle2.EmitParam>.Clear();
		// Each closed zenderiaTPool type is addressed on its own, so a pooled type missing from
		// this list is not cleared by this method.
		zenderiaTPool<zenderiaFXParticle2.PtclWorkBlock>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXParticle2.PtclWorkBlock>>.Clear();
		zenderiaTPool<zenderiaFXParticle2.PtclWork>.Clear();
		zenderiaTPool<zenderiaFX4KeyAnimValue.WorkAccess>.Clear();
		zenderiaTPool<zenderiaFXParticleForceBase.ApplyParam>.Clear();
		zenderiaTPool<zenderiaFXParticle2ChildPlug>.Clear();

		//< zenderiaFXTrail.
		zenderiaTPool<zenderiaFXTrail.zenderiaFXTrailPoint>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXTrail.zenderiaFXTrailPoint>>.Clear();
		zenderiaTPool<zenderiaFXTrail.zenderiaFXTrailParam>.Clear();

		//< zenderiaFXManager.
		zenderiaTPool<zenderiaFXMaterialCache.CacheData>.Clear();

		//< Utility.
		zenderiaTPool<zenderiaFX4KeyAnimValue>.Clear();
		zenderiaTPool<zenderiaFX4KeyAnimValue.Param>.Clear();
		zenderiaTPool<zenderiaMemReader>.Clear();
		zenderiaTPool<StringBuilder>.Clear();
		zenderiaTPool<zenderiaList<string>>.Clear();
		zenderiaTPool<zenderiaList<float>>.Clear();
		zenderiaTPool<zenderiaList<int>>.Clear();

		//< zenderiaFXWork.
		zenderiaTPool<zenderiaFXWorkFixPos>.Clear();
		zenderiaTPool<zenderiaFXWorkFixRot>.Clear();
		zenderiaTPool<zenderiaFXWorkFixScale>.Clear();
		zenderiaTPool<zenderiaFXWorkFixColor>.Clear();
		zenderiaTPool<zenderiaFXWorkLinearPos>.Clear();
		zenderiaTPool<zenderiaFXWorkLinearRot>.Clear();
		zenderiaTPool<zenderiaFXWorkLinearScale>.Clear();
		zenderiaTPool<zenderiaFXWorkLinearColor>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXWork>>.Clear();

		//< zenderiaFXParticleForce.
		zenderiaTPool<zenderiaFXSpeedForce>.Clear();
		zenderiaTPool<zenderiaFXAccelForce>.Clear();
		zenderiaTPool<zenderiaFXShakeForce>.Clear();
		zenderiaTPool<zenderiaFXScrewForce>.Clear();
		zenderiaTPool<zenderiaFXAbsorbForce>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXParticleForceBase>>.Clear();

		//< zenderiaFXPlug.
		zenderiaTPool<zenderiaFXSoundTrigger>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXTrigger>>.Clear();
		zenderiaTPool<zenderiaFXPlug>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXPlug>>.Clear();
		zenderiaTPool<zenderiaList<Vector2>>.Clear();
		zenderiaTPool<zenderiaList<Vector3>>.Clear();
		zenderiaTPool<zenderiaList<Color>>.Clear();
		// zenderiaList<int> is cleared twice, once above under Utility; the second call acts on an
		// already empty pool.
		zenderiaTPool<zenderiaList<int>>.Clear();

		//< zenderiaFX.
		zenderiaTPool<zenderiaFXSoundInfo>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXSoundInfo>>.Clear();
		zenderiaTPool<zenderiaFXParticle2>.Clear();
		zenderiaTPool<zenderiaFXSprite>.Clear();
		zenderiaTPool<zenderiaFXTrail>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXObject>>.Clear();
		zenderiaTPool<zenderiaFXParticle2ChildWork>.Clear();
		zenderiaTPool<zenderiaFXParticle2ChildParam>.Clear();
		zenderiaTPool<zenderiaList<zenderiaFXObjectBase>>.Clear();
		zenderiaTPool<zenderiaFXParticle2.Param>.Clear();
	}

	//! @brief Pool領域の情報を返す
	//! @note デバッグやリソースのチェック向けにプールの情報を返します。\
	//! GetListDebugInfoに渡します。
	public static void DumpPoolInfo(StringBuilder sb)
	{
		// Empties the caller's builder first, so whatever it held is lost; the result is one text
		// line per pool.
		sb.Length = 0;
		DumpPool<zenderiaXorShift>(sb);
		DumpPool<zenderiaFXParticle2.EmitParam>(sb);
		DumpPool<zenderiaFXParticle2.PtclWorkBlock>(sb);
		DumpListPool<zenderiaList<zenderiaFXParticle2.PtclWorkBlock>>(sb);
		DumpPool<zenderiaFXParticle2.PtclWork>(sb);
		DumpPool<zenderiaFX4KeyAnimValue.WorkAccess>(sb);
		DumpPool<zenderiaFXParticleForceBase.ApplyParam>(sb);
		DumpPool<zenderiaFXParticle2ChildPlug>(sb);

		//< zenderiaFXTrail.
		DumpPool<zenderiaFXTrail.zenderiaFXTrailPoint>(sb);
		DumpListPool<zenderiaList<zenderiaFXTrail.zenderiaFXTrailPoint>>(sb);
		DumpPool<zenderiaFXTrail.zenderiaFXTrailParam>(sb);

		//< zenderiaFXManager.
		DumpPool<zenderiaFXMaterialCache.CacheData>(sb);

		//< Utility.
		DumpPool<zenderiaFX4KeyAnimValue>(sb);
		DumpPool<zenderiaFX4KeyAnimValue.Param>(sb);
		DumpPool<zenderiaMemReader>(sb);
		DumpPool<StringBuilder>(sb);
		DumpListPool<zenderiaList<string>>(sb);
		DumpListPool<zenderiaList<float>>(sb);
		// zenderiaList<int> is reported here through DumpPool and again under zenderiaFXPlug
		// through DumpListPool, so it appears twice in the dump.
		DumpPool<zenderiaList<int>>(sb);

		//< zenderiaFXWork.
		DumpPool<zenderiaFXWorkFixPos>(sb);
		DumpPool<zenderiaFXWorkFixRot>(sb);
		DumpPool<zenderiaFXWorkFixScale>(sb);
		DumpPool<zenderiaFXWorkFixColor>(sb);
		DumpPool<zenderiaFXWorkLinearPos>(sb);
		DumpPool<zenderiaFXWorkLinearRot>(sb);
		DumpPool<zenderiaFXWorkLinearScale>(sb);
		DumpPool<zenderiaFXWorkLinearColor>(sb);
		DumpListPool<zenderiaList<zenderiaFXWork>>(sb);

		//< zenderiaFXParticleForce.
		DumpPool<zenderiaFXSpeedForce>(sb);
		DumpPool<zenderiaFXAccelForce>(sb);
		DumpPool<zenderiaFXShakeForce>(sb);
		DumpPool<zenderiaFXScrewForce>(sb);
		DumpPool<zenderiaFXAbsorbForce>(sb);
		DumpListPool<zenderiaList<zenderiaFXParticleForceBase>>(sb);

		//< zenderiaFXPlug.
		DumpPool<zenderiaFXSoundTrigger>(sb);
		DumpListPool<zenderiaList<zenderiaFXTrigger>>(sb);
		DumpPool<zenderiaFXPlug>(sb);
		DumpListPool<zenderiaList<zenderiaFXPlug>>(sb);
		DumpListPool<zenderiaList<Vector2>>(sb);
		DumpListPool<zenderiaList<Vector3>>(sb);
		DumpListPool<zenderiaList<Color>>(sb);
		DumpListPool<zenderiaList<int>>(sb);

		//< zenderiaFX.
		DumpPool<zenderiaFXSoundInfo>(sb);
		DumpListPool<zenderiaList<zenderiaFXSoundInfo>>(sb);
		DumpPool<zenderiaFXParticle2>(sb);
		DumpPool<zenderiaFXSprite>(sb);
		DumpPool<zenderiaFXTrail>(sb);
		DumpListPool<zenderiaList<zenderiaFXObject>>(sb);
		DumpPool<zenderiaFXParticle2ChildWork>(sb);
		DumpPool<zenderiaFXParticle2ChildParam>(sb);
		DumpListPool<zenderiaList<zenderiaFXObjectBase>>(sb);
		DumpPool<zenderiaFXParticle2.Param>(sb);
	}

	private static void DumpPool<T>(StringBuilder sb) where T : new()
	{
		// Placeholders are out of argument order: {1} is lentCount, {2} poolCount and {3}
		// poolCapacity, so capacity 8, poolCount 3 and lentCount 5 print "T listCapacity=8 pool=3
		// use=5".
		sb.AppendFormat("{0} listCapacity={3} pool={2} use={1}\n",
			typeof(T).ToString(), zenderiaTPool<T>.lentCount, zenderiaTPool<T>.poolCount, zenderiaTPool<T>.poolCapacity);
	}
	private static void DumpListPool<T>(StringBuilder sb) where T : zenderiaListBase, new()
	{
		// Gives the same output as DumpPool; the only difference is the constraint that T derives
		// from zenderiaListBase.
		sb.AppendFormat("{0} listCapacity={3} pool={2} use={1}\n",
			typeof(T).ToString(), zenderiaTPool<T>.lentCount, zenderiaTPool<T>.poolCount, zenderiaTPool<T>.poolCapacity);
	}

	//! @brief zenderiaFX演出の作成
	//! @note GameObject + zenderiaFXNullの組み込み情報を持ってるクラスを作成する。\
	//! 後でrymFXBinaryなどに切り替えることもできるクラスになっている。\
	//! ファイル形式などによって使い分けられると便利と思われるので\
	//! ゲーム演出に合わせて拡張方法を考えて下さい。
	//! @see OneShot()
	public static zenderiaFX Create(string script_name)
	{
		// The GameObject exists before any component is known, so the failure path below has to
		// destroy it.
		GameObject	fx_obj = new GameObject();
		// Type.GetType with a name that has no assembly part searches only the calling assembly
		// and the core library, and returns null when nothing matches.
		System.Type	fx_type = System.Type.GetType("eel."+script_name);
		zenderiaFX		proto = (zenderiaFX)fx_obj.AddComponent(fx_type);

		// EeLに該当するスクリプトが見つからなかったのでバイナリ変換機能つきrymFXに切り替える.
		if (proto == null) {
			// A null proto here means no eel component was added, so a TextAsset under the same
			// name is tried instead.
			TextAsset	data = GetBinaryData(script_name);
			if (data != null) {
				// Fallback: a zenderiaFXBinary component is fed the TextAsset found under the same
				// name.
				proto = (zenderiaFX)fx_obj.AddComponent(typeof(zenderiaFXBinary));
				if (proto != null) {
					proto.BinaryData = data;
				}
			}
		}

		if (proto != null) {
			// Pre-increment makes the first effect "_EeL_#1"; FxID only advances when a component
			// was added.
			fx_obj.name = "_EeL_#" + (++FxID);
			// Registration in FxList is what lets the parameterless DeleteAll reach this effect.
			if (FxList != null) {
				proto.AddList(FxList);
			}
		} else {
			// DestroyImmediate removes the empty object at once, so a failed Create leaves nothing
			// in the scene and returns null.
			GameObject.DestroyImmediate(fx_obj);
		}
		return proto;
	}

	//! @brief ゲーム内でポップアップする場合に利用する方法
	//! @note 作成したゲームオブジェクトを表示ができる状態を作るための初期化をまとめて行っています。
	//! @sa Create()
	//! @sa DeleteAll()
	public static zenderiaFX OneShot(string script_name, Vector3 pos, Quaternion rot, Vector3 scale)
	{
		// Create may return null; the Unity bool test also treats a destroyed object as false, and
		// the result is passed back unchanged.
		zenderiaFX	fx = Create(script_name);
		if (fx) {
			fx.AutoDelete	= true;
			fx.LoopEnd		= true;
			// The new object has no parent yet, so these local values equal world position,
			// rotation and scale.
			fx.transform.localPosition	= pos;
			fx.transform.localRotation	= rot;
			fx.transform.localScale		= scale;
		}
		return fx;
	}

	//! @brief リストの指定を行わず全てのrymFXを削除する（オーバーロード）
	//! @sa DeleteAll(zenderiaList<zenderiaFX> fx_list)
	public static void DeleteAll()
	{
		DeleteAll(null);
	}

	//! @brief 演出オブジェクトの全削除を行う
	public static void DeleteAll(zenderiaList<zenderiaFX> fx_list)
	{
		// A null list means the shared FxList; passing another list deletes only the effects
		// registered in that list.
		if (fx_list == null) {
			fx_list = FxList;
		}
		if (fx_list != null) {
			// The loop always takes index 0 and ends only when each DestroyImmediate call takes
			// that effect out of the list.
			while (fx_list.size > 0) {
				fx_list.buffer[0].DestroyImmediate();
			}
		}
	}
	//! @brief マテリアルキャッシュのクリア
    public static void Clear()
    {
        // Empties the material cache, destroying every cached material whatever its reference
        // count, then deletes every effect in FxList.
        if (MaterialCache != null) {
            MaterialCache.Clear();
        }
        DeleteAll();
    }
	//! @defgroup BinaryDataDelegate
	//! @brief バイナリ取得用デリゲート型
	//! @note プロジェクト毎に読み込み方が違うためdelegateで切り替えられるようにしています。
	public delegate	void				InitFxFunc(zenderiaFX fx, bool binary);
	public delegate	void				DestroyFxFunc(zenderiaFX fx);
	public delegate	bool				QueryDestroyFxFunc(zenderiaFX fx);
	public delegate	TextAsset			GetBinaryDataFunc(string binary_name);	///< バイナリデータ取得用デリゲート型
	public delegate	Shader				GetShaderFunc(string shader_name);	///< シェーダ取得用デリゲート型
	public delegate	Texture				GetTextureFunc(string texture_name);		///< テクスチャ取得用デリゲート型
	public delegate	Material			GetMaterialFunc(string shader_name, string texture_name, int render_queue);		///< マテリアル取得用デリゲート型
	public delegate	AudioClip			GetAudioClipFunc(string clip_name);		///< サウンドファイル取得用デリゲート型
	public delegate	void				SoundFunc(zenderiaFX fx, zenderiaFXSoundInfo info);	///< 再生用デリゲート型
	public delegate	void				ResourceLoadFunc(zenderiaFX.ResourceLoadWork work);	///< リソース読み込みデリゲート型

	//! @defgroup BinaryDataDelegate
	//! @{
	public static InitFxFunc			InitFxDelegate = null;
	public static DestroyFxFunc			DestroyFxDelegate = null;
	public static QueryDestroyFxFunc	QueryDestroyFxDelegate = null;

	/// <summary>
	/// Each getter below calls its delegate when one is set and uses the result unless it is null,
	/// in which case the built-in lookup runs.
	/// </summary>
	public static GetBinaryDataFunc		GetBinaryDataDelegate = null;
	public static GetShaderFunc			GetShaderDelegate = null;
	public static GetTextureFunc		GetTextureDelegate = null;
	public static GetMaterialFunc		GetMaterialDelegate = null;
	public static GetAudioClipFunc		GetAudioClipDelegate = null;
	/// <summary>
	/// When PlaySoundDelegate is set, zenderiaFXSoundTrigger hands playback to it and creates no
	/// AudioSource; InitSoundDelegate runs only on the built-in path, right after the first attempt
	/// to create a source.
	/// </summary>
	public static SoundFunc				PlaySoundDelegate = null;
	public static SoundFunc				InitSoundDelegate = null;
	public static ResourceLoadFunc		ResourceLoadDelegate = null;
	//! @}

	//! @brief バイナリデータの取得
	//! @note ゲーム側でデータの取得方法は集約しています。\
	//! 実ゲームでのリソース取得はGetBinaryDataDelegateを差し替えて対応して下さい。
	public static TextAsset GetBinaryData(string name)
	{
		TextAsset data = null;
		if (GetBinaryDataDelegate != null) {
			data = GetBinaryDataDelegate(name);
			if (data != null) return data;
		}
		// Falls back to Resources.Load under the same name and, unlike the other getters, returns
		// null without logging.
		data = Resources.Load(name, typeof(TextAsset)) as TextAsset;
		return data;
	}

	//! @brief シェーダの取得
	//! @note ゲーム側でシェーダの取得方法は集約しています。\
	//! 実ゲームでのリソース取得はGetShaderDelegateを差し替えて対応して下さい。
	public static Shader GetShader(string name)
	{
		Shader	shd = null;
		if (GetShaderDelegate != null) {
			shd = GetShaderDelegate(name);
			if (shd != null) return shd;
		}
		// An unknown name yields null, which is logged and returned.
		shd = Shader.Find(name);
		if (shd == null && EnableLog) {
			LogError("Error:Shader.Find(\"" + name + "\")");
		}
		return shd;
	}
	//! @brief テクスチャの取得
	//! @note ゲーム側でテクスチャの取得方法は集約しています。\
	//! 実ゲームでのリソース取得はGetTextureDelegateを差し替えて対応して下さい。
	public static Texture GetTexture(string name)
	{
		// A null or empty name returns null before the delegate is asked, so a material built
		// without a texture name gets no main texture.
		if (name == null || name.Length == 0) return null;
		Texture	texture = null;
		if (GetTextureDelegate != null) {
			texture = GetTextureDelegate(name);
			if (texture != null) return texture;
		}
		texture = Resources.Load(name, typeof(Texture)) as Texture;
		if (texture == null && EnableLog) {
			LogError("Error:Resources.Load(\"" + name + "\", typeof(Texture))");
		}
		return texture;
	}

	public static Material GetMaterial(string shader_name, string texture_name, int render_queue)
	{
		// No texture object is passed, so the cache key carries no instance id and the texture is
		// looked up by name.
		return GetMaterial(shader_name, texture_name, null, render_queue);
	}
	public static Material GetMaterial(string shader_name, string texture_name, Texture texture, int render_queue)
	{
		// A material from the delegate bypasses the cache: it is neither stored nor counted.
		Material	material = null;
		if (GetMaterialDelegate != null) {
			material = GetMaterialDelegate(shader_name, texture_name, render_queue);
			if (material != null) return material;
		}

		string	key;
		if (EnableMaterialCache && MaterialCache != null) {
			ms_sb.Length = 0;
			// Key example: shader "A", texture "t" and queue 3000 give "A:t:3000"; the same triple
			// shares one material. A texture passed in adds its instance id, so only callers
			// passing the same texture share.
			ms_sb.AppendFormat("{0}:{1}:{2}", shader_name, texture_name, render_queue);
			if (texture != null) ms_sb.Append(':').Append(texture.GetInstanceID());
		    key = ms_sb.ToString();
			
			// add_ref true counts this caller on a hit; a hit whose stored material is null falls
			// through, and the new material then replaces that entry with a count of 1.
			if (MaterialCache.TryGetValue(ref key, out material, true) &&
				material != null) {
				return material;
			}
		} else {
		    // With the cache off this key is never read.
		    key = "";
		}

		material = new Material(GetShader(shader_name));
		// A texture passed in overrides the lookup by name.
		if (texture == null) {
			material.mainTexture = GetTexture(texture_name);
		} else {
			material.mainTexture = texture;
		}
		
		// A render_queue of -1 or lower keeps the shader's own queue, while for example 3000 is
		// written as given.
		if (render_queue > -1) material.renderQueue = render_queue;

		if (EnableMaterialCache && MaterialCache != null) {
		    // The new material enters the cache with a count of 1 for this caller; one Release of
		    // it by that caller brings the count to 0 and destroys it.
		    MaterialCache.Add(ref key, material);
		}
		return material;
	}

	//! @brief サウンドファイルの取得
	//! @note ゲーム側で音声データの取得方法は集約しています。\
	//! 実ゲームでのリソース取得はGetAudioClipDelegateを差し替えて対応して下さい。
	public static AudioClip GetAudioClip(string clip_name)
	{
		AudioClip	audio_clip = null;
		if (GetAudioClipDelegate != null) {
			audio_clip = GetAudioClipDelegate(clip_name);
			if (audio_clip != null) return audio_clip;
		}
		audio_clip = (AudioClip)Resources.Load(clip_name, typeof(AudioClip));
		if (audio_clip == null && EnableLog) {
			LogError("Error:Resources.Load(\"" + clip_name + "\", typeof(AudioClip))");
		}
		return audio_clip;
	}
}
}
 // rhyme
