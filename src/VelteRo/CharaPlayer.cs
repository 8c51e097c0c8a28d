/*
 * Loads a character made of layered image parts from a cached zip, places each part as a RawImage
 * under one base object, and decides each frame which parts are visible. LoadData runs as a
 * coroutine. It parses five CSV tables into the nested row types, joins layers to texture regions
 * by name, loads the textures and builds the objects through CreateCharaImg, and only then sets
 * isLoaded. LateUpdate rebuilds enableLayerIDs_ from the common, body, eye and mouth tables and
 * activates exactly the layer objects whose id is in that list. SetBody, SetFace and SetTalk only
 * change the ids and flags those passes read. The eye and mouth passes also keep timers that drive
 * blinking and talking.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo {
  public class CharaPlayer : MonoBehaviour {
    // LayerCsvの定義
    public class LayerCsv {
      // プロパティ
      public int              id        { get; private set; }
      public string           name      { get; private set; }
      public int              x         { get; private set; }
      public int              y         { get; private set; }
      public int              w         { get; private set; }
      public int              h         { get; private set; }
      /// <summary>
      /// Create never reads tex, lft or top from the layer table, so they stay 0 until SetSpot
      /// copies them from the spot row with the same name.
      /// </summary>
      public int              tex       { get; private set; }
      public int              lft       { get; private set; }
      public int              top       { get; private set; }

      // コンストラクタ
      private LayerCsv() {
      }

      // csvから変換
      public static Dictionary<int, LayerCsv> Create(byte[] data) {
        // Each row becomes one layer keyed by its id, and a repeated id replaces the earlier row.
        var data_out = CsvLeader.Create(data);
        var dict = new Dictionary<int, LayerCsv>();
        for (int i = 0; i < data_out.Count(); i++) {
          var c       = new LayerCsv();
          c.id        = data_out.GetInt   (i, "id"      );
          c.name      = data_out.GetString(i, "name"    );
          c.x         = data_out.GetInt   (i, "x"       );
          c.y         = data_out.GetInt   (i, "y"       );
          c.w         = data_out.GetInt   (i, "w"       );
          c.h         = data_out.GetInt   (i, "h"       );

          dict[c.id]  = c;
        }
        return dict;
      }

      /// <summary>
      /// LoadData calls this when spot.csv has a row whose name equals this layer's name. The
      /// copied values select the texture and the top-left corner of the region to sample.
      /// </summary>
      public void SetSpot(SpotCsv spot) {
        this.tex    = spot.tex;
        this.lft    = spot.lft;
        this.top    = spot.top;
      }
    }

    // LayerCommonCsvの定義
    public class LayerCommonCsv {
      // プロパティ
      public int              parts_id  { get; private set; }

      // コンストラクタ
      private LayerCommonCsv() {
      }

      // csvから変換
      public static List<LayerCommonCsv> Create(byte[] data) {
        // Rows are kept in file order, and CommonUpdate enables every parts_id listed here on
        // every frame, whatever the body or face.
        var data_out = CsvLeader.Create(data);
        var list = new List<LayerCommonCsv>();
        for (int i = 0; i < data_out.Count(); i++) {
          var c         = new LayerCommonCsv();
          c.parts_id    = data_out.GetInt   (i, "parts_id" );

          list.Add(c);
        }
        return list;
      }
    }

    // LayerBodyCsvの定義
    public class LayerBodyCsv {
      // プロパティ
      public int              body      { get; private set; }
      public int              parts_id  { get; private set; }

      // コンストラクタ
      private LayerBodyCsv() {
      }

      // csvから変換
      public static List<LayerBodyCsv> Create(byte[] data) {
        // The same parts_id may appear under several body values, and BodyUpdate enables only the
        // rows whose body matches the current body id.
        var data_out = CsvLeader.Create(data);
        var list = new List<LayerBodyCsv>();
        for (int i = 0; i < data_out.Count(); i++) {
          var c         = new LayerBodyCsv();
          c.body        = data_out.GetInt   (i, "body"      );
          c.parts_id    = data_out.GetInt   (i, "parts_id"  );

          list.Add(c);
        }
        return list;
      }
    }

    // 目
    public class LayerEye {
      public LayerEye(int _eye_id, int _shadow_id, float _min_scale) {
        this.eye_id     = _eye_id;
        this.shadow_id  = _shadow_id;
        this.min_scale  = _min_scale;
      }
      public int eye_id     { get; private set; }
      public int shadow_id  { get; private set; }
      public float min_scale { get; private set; }
    }

    // 口
    public class LayerMouth {
      public LayerMouth(int _mouth_id, float _min_scale) {
        this.mouth_id = _mouth_id;
        this.min_scale = _min_scale;
      }
      public int mouth_id   { get; private set; }
      public float min_scale { get; private set; }
    }

    // LayerFaceCsvの定義
    public class LayerFaceCsv {
      // プロパティ
      public int              face      { get; private set; }
      public List<int>        parts_ids { get; private set; }
      public List<LayerEye>   eye       { get; private set; }
      public List<LayerMouth> mouth     { get; private set; }

      // コンストラクタ
      private LayerFaceCsv() {
        this.parts_ids = new List<int>();
        this.eye    = new List<LayerEye>();
        this.mouth  = new List<LayerMouth>();
      }

      // csvから変換
      public static Dictionary<int, LayerFaceCsv> Create(byte[] data) {
        var data_out = CsvLeader.Create(data);
        var dict = new Dictionary<int, LayerFaceCsv>();
        // Several rows may share one face value and are merged into one entry. A single row can
        // add a part, an eye pair and a mouth image at once.
        for (int i = 0; i < data_out.Count(); i++) {
          var face              = data_out.GetInt   (i, "face"                );
          var parts_id          = data_out.GetInt   (i, "parts_id"            );
          var eye_parts_id      = data_out.GetInt   (i, "eye_parts_id"        );
          var eye_shadow_id     = data_out.GetInt   (i, "eye_shadow_parts_id" );
          var mouth_parts_id    = data_out.GetInt   (i, "mouth_parts_id"      );
          LayerFaceCsv c = null;
          if(dict.ContainsKey(face)) {
            c = dict[face];
          } else {
            c = new LayerFaceCsv();
            dict[face]  = c;
          }
          // An id of zero or below means the row has nothing in that column, so it is skipped.
          if(0 < parts_id) {
            c.parts_ids.Add(parts_id);
          }
          if(0 < eye_parts_id) {
            var min_scale_str = data_out.GetString(i, "min_scale" );
            // An empty min_scale cell falls back to 0.5 for eyes. A row that carries both an eye
            // and a mouth reads the same cell for both.
            var min_scale = string.Empty == min_scale_str ? 0.5f : data_out.GetFloat(i, "min_scale" );
            c.eye.Add(new LayerEye(eye_parts_id, eye_shadow_id, min_scale) );
          }
          if(0 < mouth_parts_id) {
            var min_scale_str = data_out.GetString(i, "min_scale" );
            var min_scale = string.Empty == min_scale_str ? 0.3f : data_out.GetFloat(i, "min_scale" );
            c.mouth.Add(new LayerMouth(mouth_parts_id, min_scale) );
          }
        }
        return dict;
      }
    }

    // SpotCsvの定義
    public class SpotCsv {
      // プロパティ
      public string           name      { get; private set; }
      public int              tex       { get; private set; }
      public int              lft       { get; private set; }
      public int              top       { get; private set; }
      public int              rht       { get; private set; }
      public int              btm       { get; private set; }

      public int              ow        { get; private set; }
      public int              oh        { get; private set; }

      public int              ofsLft    { get; private set; }
      public int              ofsTop    { get; private set; }
      public int              ofsRht    { get; private set; }
      public int              ofsBtm    { get; private set; }

      // コンストラクタ
      private SpotCsv() {
      }

      // csvから変換
      public static Dictionary<string, SpotCsv> Create(byte[] data) {
        // Rows are keyed by name so layers can find their region, and a repeated name keeps the
        // last row.
        var data_out = CsvLeader.Create(data);
        var dict = new Dictionary<string, SpotCsv>();
        for (int i = 0; i < data_out.Count(); i++) {
          var c         = new SpotCsv();
          c.name        = data_out.GetString(i, "name"    );
          c.tex         = data_out.GetInt   (i, "tex"     );
          c.lft         = data_out.GetInt   (i, "lft"     );
          c.top         = data_out.GetInt   (i, "top"     );
          c.rht         = data_out.GetInt   (i, "h"       );
          c.btm         = data_out.GetInt   (i, "btm"     );
          c.ow          = data_out.GetInt   (i, "ow"      );
          c.oh          = data_out.GetInt   (i, "oh"      );
          c.ofsLft      = data_out.GetInt   (i, "ofsLft"  );
          c.ofsTop      = data_out.GetInt   (i, "ofsTop"  );
          c.ofsRht      = data_out.GetInt   (i, "ofsRht"  );
          c.ofsBtm      = data_out.GetInt   (i, "ofsBtm"  );

          dict[c.name]  = c;
        }
        return dict;
      }
    }

    private readonly string LAYER_CSV_NAME        = "layer.csv";
    private readonly string LAYER_COMMON_CSV_NAME = "layer_common.csv";
    private readonly string LAYER_BODY_CSV_NAME   = "layer_body.csv";
    private readonly string LAYER_FACE_CSV_NAME   = "layer_face.csv";
    private readonly string SPOT_CSV_NAME         = "spot.csv";
    /// <summary>
    /// The texture id is padded to three digits, so tex 7 becomes image_007.png.
    /// </summary>
    private readonly string IMAGE_NAME            = "image_{0:000}.png";

    /// <summary>
    /// These are thresholds on eye_anim_cnt_ in seconds. EyeUpdate shows the second eye entry only
    /// while the counter lies between EYE_PHASE_2 and EYE_PHASE_3, and it restarts the cycle at
    /// EYE_PHASE_4.
    /// </summary>
    private readonly float EYE_PHASE_1    = 0.10000001f;
    private readonly float EYE_PHASE_2    = 0.20000002f;
    private readonly float EYE_PHASE_3    = 0.3f;
    private readonly float EYE_PHASE_4    = 0.40000004f;

    private readonly float MOUSE_PHASE_1  = 0.080000006f;
    private readonly float MOUSE_PHASE_2  = 0.20000002f;
    private readonly float MOUSE_PHASE_3  = 0.32000002f;
    private readonly float MOUSE_PHASE_4  = 0.44000003f;
    private readonly float MOUSE_PHASE_5  = 0.52000004f;
    private readonly float MOUSE_PHASE_6  = 0.64000005f;
    private readonly float MOUSE_PHASE_7  = 0.76000005f;
    private readonly float MOUSE_PHASE_8  = 0.88000005f;
    private readonly float MOUSE_PHASE_9  = 0.96000004f;
    private readonly float MOUSE_PHASE_10 = 1.08f;
    private readonly float MOUSE_PHASE_11 = 1.2f;
    private readonly float MOUSE_PHASE_12 = 1.32f;

    private const float EYE_SPEED_RATE   = 0.016666668f;
    private const float MOUSE_SPEED_RATE = 0.020000001f;

    private enum EyeState { NORMAL, CLOSE_ST, CLOSE, CLOSE_ED }
    private enum MouthState { NORMAL, CLOSE_ST, CLOSE, CLOSE_ED }

    private RectTransform                     rectTf_ = null;
    private GameObject                        baseObj_;
    /// <summary>
    /// LoadData stores the running mean of the layer centres here. The base object is shifted left
    /// by it so that this mean sits on the player's origin.
    /// </summary>
    private float centerX_;
    private float scale_ = 1.0f;
    private bool isLoaded = false;
    private Color                             mainColor_ = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    private int body_id_;
    private int face_id_;
    private bool is_talk_;
    /// <summary>
    /// Counts seconds within the current blink cycle, and only advances once eye_anim_wait_ has run
    /// down.
    /// </summary>
    private float eye_anim_cnt_;
    /// <summary>
    /// Holds the seconds left before the next blink cycle starts.
    /// </summary>
    private float eye_anim_wait_;
    /// <summary>
    /// Flips between 0 and 1 on each RandomEye call, so the wait alternates between two ranges.
    /// </summary>
    private int eye_anim_wait_type_;
    /// <summary>
    /// Counts seconds of talking and wraps back to 0 after passing 10.
    /// </summary>
    private float mouth_anim_cnt_;
    private EyeState          eyeState_;
    private MouthState        mouthState_;

    private Dictionary<int, LayerCsv>         layerDict_;
    private List<LayerCommonCsv>              layerCommonList_;
    private List<LayerBodyCsv>                layerBodyList_;
    private Dictionary<int, LayerFaceCsv>     layerFaceDict_;

    /// <summary>
    /// Rebuilt from scratch on every LateUpdate, it holds the layer ids to show this frame, each id
    /// once.
    /// </summary>
    private List<int>                         enableLayerIDs_   = new List<int>();
    /// <summary>
    /// Keyed by layer id and filled by CreateCharaImg. It serves both as the set of ids that can be
    /// shown and as the objects to switch on or off.
    /// </summary>
    private Dictionary<int, GameObject>       layerObjs_        = new Dictionary<int, GameObject>();
    private Dictionary<int, RawImage>         layerImgs_        = new Dictionary<int, RawImage>();
    private Dictionary<int, Texture>          textures_         = new Dictionary<int, Texture>();

    /// <summary>
    /// coord and scale both go through rectTf_, which Awake sets, so they work only after Awake.
    /// </summary>
    public Vector2 coord {
      get { return rectTf_.anchoredPosition; }
      set { rectTf_.anchoredPosition = value; }
    }

    public float scale {
      get { return scale_; }
      set {
        scale_ = value;
        rectTf_.localScale = new Vector3(scale_, scale_, scale_);
      }
    }

    /// <summary>
    /// Setting the colour tints every RawImage already created, while images made later keep their
    /// own colour.
    /// </summary>
    public Color mainColor {
      get { return mainColor_; }
      set {
        mainColor_ = value;
        foreach(var pair in layerImgs_) {
          if(null != pair.Value) {
            pair.Value.color = mainColor_;
          }
        }
      }
    }

    /// <summary>
    /// Makes sure the player has a RectTransform, so it can act as the UI parent of the base
    /// object.
    /// </summary>
    void Awake() {
      rectTf_ = gameObject.GetComponent<RectTransform>();
      if(null == rectTf_) {
        rectTf_ = gameObject.AddComponent<RectTransform>();
      }
    }

    /// <summary>
    /// Visibility is worked out from nothing each frame, so a part that no longer belongs to the
    /// current body or face simply drops out of the list.
    /// </summary>
    void LateUpdate() {
      if(!isLoaded) { return; }

      enableLayerIDs_.Clear();
      CommonUpdate();
      BodyUpdate();
      EyeUpdate();
      MouthUpdate();

      // Ids in the list that have no layer object are ignored, and every layer object not in the
      // list is turned off.
      foreach(var it in layerObjs_) {
        it.Value.SetActive( enableLayerIDs_.Contains( it.Key ) );
      }
    }

    public void Release() {
      baseObj_.SetActive(false);
      foreach (var it in textures_) {
        Util.DestroyAny(it.Value);
      }
      textures_.Clear();
    }
    /// <summary>
    /// Because this is an iterator, nothing runs until it is enumerated, for example with
    /// StartCoroutine. The first missing file ends it with an error log and leaves isLoaded false,
    /// so LateUpdate, Show and Hide keep doing nothing.
    /// </summary>
    public IEnumerator LoadData(int chara_id) {
      string filename = FileName.StoryCharaZip(chara_id);
      byte[] data = Util.LoadCacheFile(filename);
      Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
      if (!Utils.Zip.Load(files, data, Encoding.UTF8)) {
        Util.Err("Missing : " + filename);
        yield break;
      }

      if(!files.ContainsKey(LAYER_CSV_NAME)) {
        Util.Err("Missing : " + LAYER_CSV_NAME + " @" + filename);
        yield break;
      }
      if(!files.ContainsKey(LAYER_COMMON_CSV_NAME)) {
        Util.Err("Missing : " + LAYER_COMMON_CSV_NAME + " @" + filename);
        yield break;
      }
      if(!files.ContainsKey(LAYER_BODY_CSV_NAME)) {
        Util.Err("Missing : " + LAYER_BODY_CSV_NAME + " @" + filename);
        yield break;
      }
      if(!files.ContainsKey(LAYER_FACE_CSV_NAME)) {
        Util.Err("Missing : " + LAYER_FACE_CSV_NAME + " @" + filename);
        yield break;
      }
      if(!files.ContainsKey(SPOT_CSV_NAME)) {
        Util.Err("Missing : " + SPOT_CSV_NAME + " @" + filename);
        yield break;
      }

      // Parsing starts only after all five tables are found, so a missing table leaves the stored
      // tables as they were.
      layerDict_            = LayerCsv    .Create(files[LAYER_CSV_NAME]);
      layerCommonList_      = LayerCommonCsv.Create(files[LAYER_COMMON_CSV_NAME]);
      layerBodyList_        = LayerBodyCsv.Create(files[LAYER_BODY_CSV_NAME]);
      layerFaceDict_        = LayerFaceCsv.Create(files[LAYER_FACE_CSV_NAME]);
      var spotDict          = SpotCsv     .Create(files[SPOT_CSV_NAME]);

      // This is an incremental mean that starts from 0. Layer centres 125 (x 100, w 50) and 350 (x
      // 300, w 100) give 125 after the first layer, then 125 + (350 - 125) / 2 = 237.5.
      int cnt = 1;
      foreach(var it in layerDict_) {
        var layer = it.Value;
        if(spotDict.ContainsKey(layer.name)) {
          layer.SetSpot(spotDict[layer.name]);
        }
        this.centerX_ += (layer.x + layer.w * 0.5f - this.centerX_) / cnt;
        ++cnt;
      }

      // Each distinct texture id is collected once, so every image file is decoded a single time.
      List<int> tex_ids = new List<int>();
      foreach (var it in layerDict_) {
        LayerCsv layer = it.Value;
        if (!tex_ids.Contains(layer.tex)) {
          tex_ids.Add(layer.tex);
        }
      }

      // Any missing image ends the load, and textures already created stay in textures_.
      foreach (var tex_id in tex_ids) {
        var name = string.Format(IMAGE_NAME, tex_id);
        if (!files.ContainsKey(name)) {
          Util.Err("Missing : " + name + " @" + filename);
          yield break;
        }
        textures_[tex_id] = Util.CreateTexture2D(files[name], FilterMode.Bilinear);
      }

      // The objects are built only after every texture is loaded, because CreateCharaImg looks up
      // each layer's tex id in textures_.
      CreateCharaImg();

      this.isLoaded = true;
    }
    private void CreateCharaImg() {

      // The base object starts inactive, so nothing appears until Show is called.
      baseObj_ = new GameObject();
      baseObj_.name = "Base";
      baseObj_.SetActive(false);
      var rectTf = baseObj_.AddComponent<RectTransform>();
      rectTf.anchoredPosition = new Vector2( -this.centerX_, 0);
      rectTf.SetParent(this.rectTf_, false);
      foreach (var it in layerDict_) {
        var layer         = it.Value;
        var obj           = new GameObject();
        var rawImg        = obj.AddComponent<RawImage>();
        var objRectTf     = obj.GetComponent<RectTransform>();
        obj.name          = layer.name;
        objRectTf.anchorMin = new Vector2(0.5f, 0.5f);
        objRectTf.anchorMax = new Vector2(0.5f, 0.5f);
        objRectTf.pivot     = new Vector2(0.5f, 0.5f);
        // The layer's y is flipped against 720. For example, y 100 with h 200 places the centre at
        // 720 - 200 = 520.
        objRectTf.anchoredPosition = new Vector2(
          layer.x + layer.w * 0.5f,
          720 - (layer.y + layer.h * 0.5f));
        objRectTf.sizeDelta = new Vector2(layer.w, layer.h);
        objRectTf.localScale = new Vector3(1, 1, 1);
        objRectTf.SetParent(rectTf, false);

        var texture       = textures_[layer.tex];
        
        // The UV rect starts half a texel inside the region and is one texel smaller, which keeps
        // bilinear sampling off neighbouring pixels. v is taken as 1 minus the normalized bottom
        // row, because texture coordinates have their origin at the bottom left.
        var offset_u          = Util.NormalizeValue(layer.lft + 0.5f, texture.width);
        var offset_v          = 1.0f - Util.NormalizeValue(layer.top + layer.h - 0.5f, texture.height);
        var scale_w           = Util.NormalizeValue(layer.w - 1f, texture.width);
        var scale_h           = Util.NormalizeValue(layer.h - 1f, texture.height);
        rawImg.texture = texture;
        rawImg.uvRect  = new Rect(offset_u, offset_v, scale_w, scale_h);
        
        obj.SetActive(false);
        
        layerObjs_[it.Key] = obj;
        layerImgs_[it.Key] = rawImg;
      }

      Util.SetLayer(baseObj_, rectTf_.gameObject.layer);

      this.eyeState_        = EyeState.NORMAL;
      this.mouthState_      = MouthState.NORMAL;

      // isLoaded is still false at this point, so SetFace only stores face 1 and leaves the blink
      // and talk timers at their current values.
      SetBody(1);
      SetFace(1);
    }

    public void Show() {
      if (!this.isLoaded) { return; }

      baseObj_.SetActive(true);
    }

    public void Hide() {
      if (!this.isLoaded) { return; }

      baseObj_.SetActive(false);
    }

    /// <summary>
    /// The new body takes effect at the next LateUpdate. The id is not checked against the body
    /// table, so an unknown id shows only the common and face parts.
    /// </summary>
    public void SetBody(int body_id) {

      this.body_id_              = body_id;
    }

    /// <summary>
    /// The face's eyes and mouth are shown again right away with fresh timers. Before loading
    /// the face is only stored, and LoadData then starts on face 1.
    /// </summary>
    public void SetFace(int face_id) {

      this.face_id_              = face_id;
      if (!this.isLoaded) { return; }

      EyeReset();
      MouthReset();
    }

    /// <summary>
    /// Once loaded, restarting the mouth counter makes talking begin on the first mouth image.
    /// </summary>
    public void SetTalk(bool is_talk) {

      this.is_talk_              = is_talk;
      if (!this.isLoaded) { return; }
      MouthReset();
    }

    /// <summary>
    /// Adds every common part and skips ids already in the list.
    /// </summary>
    private void CommonUpdate() {
      foreach(var common in this.layerCommonList_) {
        if(!enableLayerIDs_.Contains(common.parts_id)) {
          enableLayerIDs_.Add(common.parts_id);
        }
      }
    }
    private void BodyUpdate() {
      foreach(var body in this.layerBodyList_) {
        if(body.body != body_id_) { continue; }

        if(!enableLayerIDs_.Contains(body.parts_id)) {
          enableLayerIDs_.Add(body.parts_id);
        }
      }
    }
    /// <summary>
    /// Setting the wait type to 0 makes RandomEye flip it to 1, so the first wait uses the 10–300
    /// range. The counter then restarts at the beginning of a cycle.
    /// </summary>
    private void EyeReset() {
      eye_anim_wait_type_ = 0;
      eye_anim_wait_        = RandomEye();
      eye_anim_cnt_         = 0f;
      EyeUpdate();
    }
    /// <summary>
    /// The ranges alternate. Type 1 returns RandInt(10, 300) / 60 and type 0 returns RandInt(120,
    /// 240) / 60, so a draw of 120 means a 2-second wait.
    /// </summary>
    private float RandomEye() {
      this.eye_anim_wait_type_ = (this.eye_anim_wait_type_ + 1) % 2;
      if (this.eye_anim_wait_type_ == 0) {
        return Util.RandInt(120, 240) / 60f;
      }
      return Util.RandInt(10, 300) / 60f;
    }
    /// <summary>
    /// Enables the current face's fixed parts plus one eye entry and its optional shadow. A face id
    /// with no table entry adds nothing.
    /// </summary>
    private void EyeUpdate() {
      if(layerFaceDict_.ContainsKey(face_id_)) {
        var face = this.layerFaceDict_[ face_id_ ];
        // 目マスク
        foreach(var part in face.parts_ids) {
          if(!enableLayerIDs_.Contains(part)) {
            enableLayerIDs_.Add(part);
          }
        }
        if(0 < face.eye.Count) {
          int     layerEyeIndex = 0;
          // With only one eye entry there is no blinking, and this pass leaves the timers alone.
          if(1 < face.eye.Count) {
            // The wait runs first and then one counter cycle. A frame spent counting down never
            // advances the cycle.
            if(0f < eye_anim_wait_) {
              eye_anim_wait_ -= Time.deltaTime;
            } else {
              if (this.eye_anim_cnt_ < EYE_PHASE_1) {
                // 見開き1
              } else if (this.eye_anim_cnt_ < EYE_PHASE_2) {
                // 見開き2
              } else if (this.eye_anim_cnt_ < EYE_PHASE_3)  {
                layerEyeIndex = 1;
              }else if (this.eye_anim_cnt_ < EYE_PHASE_4) {
                // 見開き3
              }
              // The counter advances after the index is chosen, so the choice uses the value from
              // before this frame. On reaching EYE_PHASE_4 the cycle ends and a new wait is drawn.
              this.eye_anim_cnt_ += Time.deltaTime;
              if (EYE_PHASE_4 <= this.eye_anim_cnt_) {
                this.eye_anim_cnt_ = 0;
                eye_anim_wait_ = RandomEye();
              }
            }
          }
          var eyeID             = face.eye[layerEyeIndex].eye_id;
          var shadowEyeId       = face.eye[layerEyeIndex].shadow_id;

          if(this.layerObjs_.ContainsKey(eyeID) && 
            !enableLayerIDs_.Contains(eyeID)) {
            enableLayerIDs_.Add(eyeID);
          }
          // A shadow id of 0 or below means there is no shadow. Ids without a layer object are
          // skipped, like the eye itself.
          if(0 < shadowEyeId && this.layerObjs_.ContainsKey(shadowEyeId) &&
            !enableLayerIDs_.Contains(shadowEyeId)) {
            enableLayerIDs_.Add(shadowEyeId);
          }
        }
      }
    }
    private void MouthReset() {
      mouth_anim_cnt_       = 0;
      MouthUpdate();
    }
    /// <summary>
    /// Shows exactly one mouth image per frame for the current face, and only indices 0 and 1 are
    /// ever used.
    /// </summary>
    private void MouthUpdate() {
      if(layerFaceDict_.ContainsKey(face_id_)) {
        var face = layerFaceDict_[ face_id_ ];
        // 口
        if(0 < face.mouth.Count) {
          var layerMouthIndex = 0;
          // The mouth animates only while talking and only if the face has at least two mouth
          // images. Otherwise index 0 shows and the counter stays where it is.
          if(1 < face.mouth.Count && is_talk_) {
            mouth_anim_cnt_ += Time.deltaTime;
            if( 10f < mouth_anim_cnt_ ) {
              mouth_anim_cnt_ = 0;
            }
            // The image switches every 0.15 seconds. A counter of 0.16 gives 1 & 1 = 1, and 0.31
            // gives 2 & 1 = 0.
            layerMouthIndex = ((int)(mouth_anim_cnt_ / 0.15f)) & 1;
          }

          var mouthID     = face.mouth[layerMouthIndex].mouth_id;
          if(this.layerObjs_.ContainsKey(mouthID) && 
            !enableLayerIDs_.Contains(mouthID) ) {
            enableLayerIDs_.Add(mouthID);
          }
        }
      }
    }
  }
}
