/*
 * Holds dress-up state that has to survive scene loads. A singleton component, created on first
 * use, keeps a static table of saved slots, one for each SaveKey value up to hair_f, and each slot
 * has a path and a visibility flag. The change methods build asset paths from an item index, load
 * textures or sprites asynchronously through AssetKit, and apply them to a Bones2D armature in the
 * load callbacks. Unless told not to, they also record the index in the matching slot, which
 * UpdateImage later reads back through getDatasByKey. initDatas, run from Awake, must finish
 * before any slot is read or written.
 */
using System.Collections.Generic;
using UnityEngine;
using WFrame;

public class GameDataManager : MonoBehaviour {
	/// <summary>
	/// Each value also serves as an index into the saved-slot table: hair is 0 and hair_f is 14, so
	/// the table's 15 entries cover every key before none.
	/// </summary>
	public enum SaveKey{
		hair = 0,
		headwear,
		top,
		skirt,
		glove,
		belt,
		little_flower,
		dress,
		veil,
		shoe,
		earring,
		necklace,
		bracelet,
		flower,
		hair_f,
		none,
	}

	/// <summary>
	/// One saved slot. path holds whatever string the caller stored, such as the item index written
	/// by the change methods, and UpdateImage copies isVisible onto a renderer's enabled flag.
	/// </summary>
	public struct Data{
		public string path;
		public bool isVisible;
	}
		
	public bool isIPad;
	public bool isFirstInMap = true;
	public bool isChangeDress;
	public bool isMoreGameBtnClick;
    public bool isIapParches;
    public bool isInHair;
    public bool isInMakeup;
    public bool isInDressup;

    public bool isPractice = true;
    public bool isInPracticeDress;
    public bool isInPractice;
    public bool isPracticeSuccess;

    public bool isInRaceDress;
    public bool isInRace;

	/// <summary>
	/// Starting visibility for each slot, by index. Hair, top and skirt (0, 2 and 3) start visible.
	/// The array has only 14 entries, so slot 14 (hair_f) keeps the default false.
	/// </summary>
	public bool[] defaultVisible = new bool[]{
		true,false,true,true,false,false,false,false,false,false,false,false,false,false
	};

	/// <summary>
	/// UpdateImage hides these keys on the shoot page when the dress was not changed. It applies
	/// the dress list below afterwards, so a key that is in both lists ends up shown.
	/// </summary>
	public SaveKey[] m_desiginKey = new SaveKey[]{
		SaveKey.top, SaveKey.skirt,
		SaveKey.glove, SaveKey.belt,
		SaveKey.little_flower,
	};

	public SaveKey[] m_dresssKey = new SaveKey[]{
		SaveKey.top, SaveKey.skirt, 
		SaveKey.shoe, SaveKey.glove,
		SaveKey.earring, SaveKey.headwear
	};

	public RectTransform launchContainer;

	private static GameDataManager m_instance;

	private List<Data> m_designDataList = new List<Data>();
    
	private Texture nullTexture;
	/// <summary>
	/// The table is static, so the whole process shares one copy. A duplicate instance is destroyed
	/// in Awake before it reaches initDatas, so it never resets the table.
	/// </summary>
	private static Data[] m_saveDatas;
	private GameObject m_makeup;

	/// <summary>
	/// Names of the armature parts that make up a top. Each name is also the folder and file stem
	/// of that part's texture.
	/// </summary>
	public string[] topKeys = new string[]{
		"l-arm1","l-arm2","l-hand",
		"r-arm1", "r-arn2", "r-hand",
		"top",
	};

	public string[] shoeKeys = new string[]{
		"xie-qian","xie-hou",
	};

	public string[] sockKeys = new string[]{
		"l-foot","l-leg1","l-leg2",
		"r-foot", "r-leg1", "r-leg2"
	};

	/// <summary>
	/// When no instance exists yet, AddComponent runs Awake straight away, and Awake registers the
	/// new component as m_instance, so later calls get the same object.
	/// </summary>
	public static GameDataManager Instance{
		get{
			if(m_instance ==  null){
				GameObject obj = new GameObject ("[GameDataManager]");
                return obj.AddComponent<GameDataManager>();
            }
			
			return m_instance;
		}
	}

	void Awake(){
		// A second copy, such as one placed in a later scene, destroys its whole GameObject and
		// leaves the first instance and its data in place.
		if (m_instance) {
			Destroy (gameObject);
			return;
		}
		name = "[GameDataManager]";
		m_instance = this;
		DontDestroyOnLoad (gameObject);

		initDatas ();
        Debug.Log(Screen.width + " --width !!!!");
        Debug.Log(Screen.height + " --height !!!!");
        Debug.Log(Screen.width * 1.0f / Screen.height);
        // A 1536x2048 screen gives 0.75 and sets the flag; a 1080x1920 screen gives 0.5625 and
        // leaves it false.
        if (Screen.width * 1.0f / Screen.height > 0.74f) {
			isIPad = true;
		}

        StartCoroutine (AssetKit.LoadTextureAsync ("Assets/Game/Scenes/Dressup/Sprites/dot.png" ,(t)=>{
			nullTexture = t;
		}));
	}

	public void printSaveDatas(){
		print ("----------save datas ------");
		int idx = 0;
		foreach (var data in m_saveDatas) {
			print ("current idx " + idx);
			print (data.isVisible);
			print (data.path);
			print (" ");
			idx++;
		}
	}

	private void initDatas(){
		// Every entry starts with a null path, because the loop below only sets visibility.
		m_saveDatas = new Data[15];
		for (int i = 0; i < defaultVisible.Length; i++) {
			m_saveDatas [i].isVisible = defaultVisible [i];
		}
	}

	/// <summary>
	/// Returns a copy of the struct, so changing the result does not change the stored slot; use
	/// setValueByKey to write.
	/// </summary>
	public Data getDatasByKey(SaveKey key){
		return m_saveDatas [(int)key];
	}

	public void setValueByKey(SaveKey key, string path, bool isVisible = true){
		m_saveDatas [(int)key].path = path;
		m_saveDatas [(int)key].isVisible = isVisible;
	}

	public GameObject Makeup{
		get{ 
			return m_makeup;
		}
		set{ 
			m_makeup = value;
		}
	}

	/// <summary>
	/// Entries are only ever added to the list; this class never removes any.
	/// </summary>
	public void addDesignData(Data d){
		Data data;
		data = new Data ();
		data.path = d.path;
		data.isVisible = d.isVisible;
		m_designDataList.Add(data);
	}

	/// <summary>
	/// Returns the list itself, not a copy, so callers can change the stored entries.
	/// </summary>
	public List<Data> getDesignDataList(){
		return m_designDataList;
	}

	/// <summary>
	/// Starts one load for each name in topKeys and returns before any of them finish. Index 0
	/// picks the base file and other indexes are offset by one, so idx 3 loads top/top-2.png. If a
	/// variant texture comes back null, the callback loads that part's base file instead, so the
	/// fallback happens part by part.
	/// </summary>
	public void changeTop(Bones2D.Armature model, int idx, bool saveKey = true){
		foreach (var key in topKeys) {
			var url = string.Empty;
			if (idx == 0) {
				url = "Assets/Game/Scenes/Dressup/Sprites/dress/" + key + "/" + key + ".png";
			} else {
				url = "Assets/Game/Scenes/Dressup/Sprites/dress/" + key + "/" + key + "-" + (idx - 1) + ".png";
			}

			StartCoroutine (AssetKit.LoadTextureAsync (url, (t) => {
				if(t == null){
					url = "Assets/Game/Scenes/Dressup/Sprites/dress/" + key + "/" + key + ".png";
					StartCoroutine (AssetKit.LoadTextureAsync (url ,(dt)=>{
						model.ChangeSpriteMesh(key, dt,null, true);
					}));

				}else {
					model.ChangeSpriteMesh(key, t,null, true);
				}
			}));
		}
		// The slot is written at once, before the textures arrive. Passing false reapplies a look
		// without overwriting the saved index.
		if (saveKey) {
			setValueByKey (SaveKey.top, idx.ToString ());
		}
	}

	/// <summary>
	/// Uses the same index scheme as changeTop (idx 1 loads skirt-0.png), but it loads a sprite,
	/// passes on that sprite's texture, and has no fallback.
	/// </summary>
	public void changeSkirt(Bones2D.Armature model, int idx, bool saveKey = true){
		var url = string.Empty;
		if (idx == 0) {
			url = "Assets/Game/Scenes/Dressup/Sprites/dress/skirt/skirt.png";
		} else {
			url = "Assets/Game/Scenes/Dressup/Sprites/dress/skirt/skirt-" + (idx - 1) + ".png";
		}

		StartCoroutine (AssetKit.LoadSpriteAsync (url, (s) => {
			model.ChangeSpriteMesh("skirt", s.texture, null, true);
		}));

		if (saveKey) {
			setValueByKey (SaveKey.skirt, idx.ToString ());
		}
	}

	/// <summary>
	/// Unlike the top and skirt, the index is not offset: idx 2 loads xie-qian-2.png and
	/// xie-hou-2.png.
	/// </summary>
	public void changeShoe(Bones2D.Armature model, int idx, bool saveKey = true){
		foreach (var key in shoeKeys) {
			var url = string.Empty;
			if (idx == 0) {
				url = "Assets/Game/Scenes/Dressup/Sprites/shoes/" + key + "/" + key + ".png";
			} else {
				url = "Assets/Game/Scenes/Dressup/Sprites/shoes/" + key + "/" + key + "-" + idx + ".png";
			}

			StartCoroutine (AssetKit.LoadTextureAsync (url, (t) => {
				model.ChangeSpriteMesh(key, t, null, true);
			}));
		}
		if (saveKey) {
			setValueByKey (SaveKey.shoe, idx.ToString ());
		}
	}

	/// <summary>
	/// Uses the index without an offset, like changeShoe. The two parts whose names end in leg1 are
	/// swapped with ChangeSpriteFrame and the other parts with ChangeSpriteMesh. The index is
	/// recorded in the glove slot.
	/// </summary>
	public void changeSock(Bones2D.Armature model, int idx, bool saveKey = true){
		foreach (var key in sockKeys) {
			var url = string.Empty;
			if (idx == 0) {
				url = "Assets/Game/Scenes/Dressup/Sprites/socks/" + key + "/" + key + ".png";
			} else {
				url = "Assets/Game/Scenes/Dressup/Sprites/socks/" + key + "/" + key + "-" + idx + ".png";
			}

			print (url);
			StartCoroutine (AssetKit.LoadTextureAsync (url, (t) => {
				if(key == "l-leg1" || key == "r-leg1" ){
					model.ChangeSpriteFrame(key, t, null, true);
				}else{
					model.ChangeSpriteMesh(key, t, null, true);
				}

			}));
		}

		if (saveKey) {
			setValueByKey (SaveKey.glove, idx.ToString ());
		}
	}

	/// <summary>
	/// Index 0 loads the dot sprite instead of an earring. The sprite goes to child 1 of the
	/// armature's hair-1 attachment.
	/// </summary>
	public void changeEarring(Bones2D.Armature model, int idx, bool saveKey = true){
		var url = string.Empty;
		if (idx == 0) {
			url = "Assets/Game/Scenes/Dressup/Sprites/dot.png";
		} else {
			url = "Assets/Game/Scenes/Dressup/Sprites/earring/" + idx + ".png";
		}

		StartCoroutine (AssetKit.LoadSpriteAsync (url, (spt) => {
			var earring = model.GetAttachmentByName("hair-1").transform.GetChild(1);
			earring.GetComponent<SpriteRenderer>().sprite = spt;
		}));

		if (saveKey) {
			setValueByKey (SaveKey.earring, idx.ToString ());
		}
	}

	/// <summary>
	/// Works like changeEarring, but uses the headwear folder and child 0 of the same hair-1
	/// attachment.
	/// </summary>
	public void changeHeadwear(Bones2D.Armature model, int idx, bool saveKey = true){
		var url = string.Empty;
		if (idx == 0) {
			url = "Assets/Game/Scenes/Dressup/Sprites/dot.png";
		} else {
			url = "Assets/Game/Scenes/Dressup/Sprites/headwear/headwear-" + idx + ".png";
		}

		StartCoroutine (AssetKit.LoadSpriteAsync (url, (spt) => {
			var headwear = model.GetAttachmentByName("hair-1").transform.GetChild(0);
			headwear.GetComponent<SpriteRenderer>().sprite = spt;
		}));

		if (saveKey) {
			setValueByKey (SaveKey.headwear, idx.ToString ());
		}
	}

	public void updateAllSortingForArmature(Bones2D.Armature armature){

	}
}
