/*
 * Keeps typed game settings in memory as obscured floats, ints, strings and lists, and turns them
 * into one binary blob that is written to a local file and exchanged with a backend. An Inspector
 * flag read in Awake picks whether a component claims the personal or the shared store; the first
 * claimant of each loads at once from its file, and the shared one also from a bundled resource.
 * Json values are edited through a cache that becomes plain strings only inside CreateBytes, so
 * they reach storage only through Save or SaveToBackend. The blob holds six sections in a fixed
 * order that CreateBytes and LoadFromBytes must keep in step. An int under "version" is raised on
 * each backend save and compared on each backend load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class CloudPlayerPrefs : MonoBehaviour {
  /// <summary>
  /// Parsed objects by key. HandleJsonCache copies them into strings, overwriting any entry with
  /// the same key, and that happens only in CreateBytes.
  /// </summary>
  private Dictionary<string, JsonObject> jsonCache = new Dictionary<string, JsonObject>();
  public Dictionary<string, ObscuredFloat> floats = new Dictionary<string, ObscuredFloat>();
  public Dictionary<string, ObscuredInt> ints = new Dictionary<string, ObscuredInt>();
  public Dictionary<string, ObscuredString> strings = new Dictionary<string, ObscuredString>();
  public Dictionary<string, List<ObscuredInt>> intList = new Dictionary<string, List<ObscuredInt>>();
  public Dictionary<string, List<ObscuredFloat>> floatList = new Dictionary<string, List<ObscuredFloat>>();
  public Dictionary<string, List<ObscuredString>> stringList = new Dictionary<string, List<ObscuredString>>();

  /// <summary>
  /// -1 means no blob read yet. LoadFromBytes sets it from the "data_version" int, or to 0 for a
  /// personal blob without one. For the shared store it decides whether a later blob replaces the
  /// data.
  /// </summary>
  int _nVersion = -1;
  [SerializeField]
  bool is_shared; // only to change in Inspector
  bool mainmenuLoaded;

  public static event System.Action<CloudPlayerPrefs> OnLoaded;
  public static CloudPlayerPrefs Instance { get; private set; }
  public static CloudPlayerPrefs SharedInstance { get; private set; }
  public bool IsShared { get { return is_shared; } private set { is_shared = value; } }
  public bool IsLoaded { get; private set; }
  string previousScene = string.Empty;

  void Awake() {
    // The crypto keys are reseeded only while neither singleton exists, so only by the first
    // instance to wake.
    if (Instance == null && SharedInstance == null) {
      InitAnticheat();
    }
    // Every instance subscribes, including one that does not become a singleton; OnDestroy removes
    // the handler.
    SceneManager.sceneLoaded += OnSceneLoaded;
    if (IsShared) {
      InitShared();
    } else {
      InitPersonal();
    }
  }

  /// <summary>
  /// Data was already loaded in Awake, so listeners see filled stores. LoadFromBytes also raises
  /// OnLoaded, so a listener can be called more than once per instance.
  /// </summary>
  void Start() {
    if (OnLoaded != null) {
      OnLoaded(this);
    }
  }

  void OnDestroy() {
    SceneManager.sceneLoaded -= OnSceneLoaded;
  }

  void OnApplicationPause(bool pause) {
    // The local file is written on pause only while no GameManager instance exists.
    if (pause && GameManager.Instance == null) {
      Save();
    }
  }

  /// <summary>
  /// A backend save runs on each return to the main menu from a game scene, but not on the first
  /// main menu load. Example: menu (sets the flag), game, menu: previousScene is the game scene, so
  /// SaveToBackend runs.
  /// </summary>
  void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
    if (IsShared) {
      return;
    }
    bool mainmenu = scene.name == Singleton.mainmenuScene;
    if (mainmenu) {
      if (mainmenuLoaded) {
        if (Utils.IsGameScene(previousScene)) {
          SaveToBackend((ok) => {
            Debug.Log("Save to backend after scene load (" + scene.name + "): " + ok);
          });
        } else {
          Debug.Log("Skip save because previous scene not game scene");
        }
      } else {
        mainmenuLoaded = true;
      }
    }
    previousScene = scene.name;
  }

  void InitAnticheat() {
    Debug.Log("init anticheat");
    // Random keys fall between 1234 and just below Int32.MaxValue.
    ObscuredInt.SetNewCryptoKey(UnityEngine.Random.Range(1234, Int32.MaxValue));
    ObscuredFloat.SetNewCryptoKey(UnityEngine.Random.Range(1234, Int32.MaxValue));
    ObscuredString.SetNewCryptoKey(Utils.GetRandomString(32));
  }

  void InitPersonal() {
    // If a personal instance already exists, this one loads nothing and its stores stay empty.
    if (Instance == null) {
      Instance = this;
      IsShared = false;
      Load();
    }
  }

  void InitShared() {
    if (SharedInstance == null) {
      SharedInstance = this;
      IsShared = true;
      Load();
    }
  }

  /// <summary>
  /// DeleteLocalFiles builds the same two paths by hand, so the names must match there.
  /// </summary>
  string GetSaveFilePath() {
    if (IsShared) {
      return Application.persistentDataPath + "/SharedCloudPlayerPrefs.save";
    } else {
      return Application.persistentDataPath + "/CloudPlayerPrefs.save";
    }
  }

  /// <summary>
  /// Only memory is cleared; the file keeps its data until the next Save.
  /// </summary>
  public void ClearAll() {
    floats.Clear();
    strings.Clear();
    ints.Clear();
    intList.Clear();
    floatList.Clear();
    stringList.Clear();
    jsonCache.Clear();
  }

  /// <summary>
  /// One key may sit in several stores, so it is removed from all of them.
  /// </summary>
  public void DeleteKey(string key) {
    jsonCache.Remove(key);
    floats.Remove(key);
    strings.Remove(key);
    ints.Remove(key);
    intList.Remove(key);
    floatList.Remove(key);
    stringList.Remove(key);
  }

  /// <summary>
  /// The default is returned but never stored, so HasFloat stays false.
  /// </summary>
  public ObscuredFloat GetFloat(string key, float defaultValue = 0f) {
    return floats.ContainsKey(key) ? floats[key] : (ObscuredFloat)defaultValue;
  }

  public ObscuredInt GetInt(string key, int defaultValue = 0) {
    return ints.ContainsKey(key) ? ints[key] : (ObscuredInt)defaultValue;
  }

  public ObscuredString GetString(string key, string defaultValue = "") {
    return strings.ContainsKey(key) ? strings[key] : (ObscuredString)defaultValue;
  }

  /// <summary>
  /// A cached object is returned as it is, so repeated reads share one instance and unsaved SetJson
  /// edits are kept; otherwise the string is parsed and cached. A missing key parses as an empty
  /// object.
  /// </summary>
  public JsonObject GetJson(string key) {
    if (jsonCache.ContainsKey(key)) {
      return jsonCache[key];
    }
    try {
      // A missing key parses "{ }" into an empty object. On a parse error the new object returned
      // is not cached, so edits to it are lost unless passed to SetJson.
      var str = GetString(key, "{ }");
      var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(str);
      jsonCache[key] = json;
      return json;
    } catch (Exception e) {
      Debug.LogError(e.Message);
      return new JsonObject();
    }
  }

  /// <summary>
  /// Example: missing key, default 0, change 5 stores 5; a second call stores 10.
  /// </summary>
  public void ChangeFloat(string key, float change, float defaultValue = 0f) {
    float val = GetFloat(key, defaultValue);
    val += change;
    SetFloat(key, val);
  }

  public void ChangeInt(string key, int change, int defaultValue = 0) {
    int val = GetInt(key, defaultValue);
    val += change;
    SetInt(key, val);
  }

  /// <summary>
  /// A stored list is returned by reference, so adding to it changes the store. A missing key
  /// returns a new list that is not stored.
  /// </summary>
  public List<ObscuredFloat> GetFloatList(string key) {
    return floatList.ContainsKey(key) ? floatList[key] : new List<ObscuredFloat>();
  }

  public List<ObscuredInt> GetIntList(string key) {
    return intList.ContainsKey(key) ? intList[key] : new List<ObscuredInt>();
  }

  public List<ObscuredString> GetStringList(string key) {
    return stringList.ContainsKey(key) ? stringList[key] : new List<ObscuredString>();
  }


  public void SetFloat(string key, float value) {
    floats[key] = value;
  }

  public void SetInt(string key, int value) {
    ints[key] = value;
  }

  public void SetString(string key, string value) {
    strings[key] = value;
  }

  public void SetIntList(string key, List<ObscuredInt> value) {
    intList[key] = value;
  }

  public void SetFloatList(string key, List<ObscuredFloat> value) {
    floatList[key] = value;
  }

  public void SetStringList(string key, List<ObscuredString> value) {
    stringList[key] = value;
  }

  public void SetJson(string key, JsonObject json) {
    jsonCache[key] = json;
  }

  /// <summary>
  /// Must run before serializing, or Json edits would not appear in the strings section.
  /// </summary>
  void HandleJsonCache() {
    foreach (var kv in jsonCache) {
      SetString(kv.Key, kv.Value.ToString());
    }
  }

  public void AddIntToList(string listKey, int value) {
    if (!intList.ContainsKey(listKey)) {
      intList[listKey] = new List<ObscuredInt>();
    }
    intList[listKey].Add(value);
  }

  public void AddFloatToList(string listKey, float value) {
    if (!floatList.ContainsKey(listKey)) {
      floatList[listKey] = new List<ObscuredFloat>();
    }
    floatList[listKey].Add(value);
  }

  public void AddStringToList(string listKey, string value) {
    if (!stringList.ContainsKey(listKey)) {
      stringList[listKey] = new List<ObscuredString>();
    }
    stringList[listKey].Add(value);
  }

  /// <summary>
  /// jsonCache is not checked, so a key set only through SetJson reports false until CreateBytes
  /// copies it into strings.
  /// </summary>
  public bool HasKey(string key) {
    if (floats.ContainsKey(key)) {
      return true;
    }
    if (strings.ContainsKey(key)) {
      return true;
    }
    if (ints.ContainsKey(key)) {
      return true;
    }
    if (intList.ContainsKey(key)) {
      return true;
    }
    if (floatList.ContainsKey(key)) {
      return true;
    }
    if (stringList.ContainsKey(key)) {
      return true;
    }
    return false;
  }

  public bool HasFloat(string key) {
    return floats.ContainsKey(key);
  }

  public bool HasInt(string key) {
    return ints.ContainsKey(key);
  }

  public bool HasString(string key) {
    return strings.ContainsKey(key);
  }

  public bool HasFloatList(string key) {
    return floatList.ContainsKey(key);
  }

  public bool HasIntList(string key) {
    return intList.ContainsKey(key);
  }

  public bool HasStringList(string key) {
    return stringList.ContainsKey(key);
  }

  public void Save() {
    // Any nonzero backend device type skips saving entirely, including the profile save.
    if (Backend.Instance != null && Backend.Instance.deviceType != 0) {
      Debug.Log("Not saving because client type: " + Backend.Instance.deviceType);
      return;
    }
    try {
      if (!IsShared) {
        Profile.GetProfile().Save();
      }
      var bytes = CreateBytes();
      string saveFilePath = GetSaveFilePath();
      File.WriteAllBytes(saveFilePath, bytes);
      Debug.Log("Saved: " + FriendlyName());
    } catch (System.Exception exception) {
      Debug.LogError("CloudPlayerPrefs could not be saved.");
      Debug.LogException(exception);
    }
  }

  void LoadFromResources() {
    // This runs after the shared file is read. On that second load, the resource data replaces the
    // file data only when its "data_version" is higher.
    var asset = (Resources.Load("SharedPlayerPrefs") as TextAsset);
    if (asset != null) {
      var bytes = asset.bytes;
      LoadFromBytes(bytes);
    }
  }

  public string FriendlyName() {
    return this.IsShared ? "Shared" : "Personal";
  }

  /// <summary>
  /// A missing personal file leaves the stores unchanged. Errors are logged and not rethrown.
  /// </summary>
  public void Load() {
    try {
      if (!IsShared) {
        string saveFilePath = GetSaveFilePath();
        if (File.Exists(saveFilePath)) {
          byte[] bytes = File.ReadAllBytes(saveFilePath);
          LoadFromBytes(bytes);
          Debug.Log("Loaded local: " + FriendlyName());
        }
      } else {
        string saveFilePath = GetSaveFilePath();
        if (File.Exists(saveFilePath)) {
          byte[] bytes = File.ReadAllBytes(saveFilePath);
          LoadFromBytes(bytes);
        }
        LoadFromResources();
      }
    } catch (System.Exception exception) {
      Debug.LogError("CloudPlayerPrefs could not be loaded");
      Debug.LogException(exception);
    }
  }

  /// <summary>
  /// Section order: floats, ints, strings, float lists, int lists, string lists. LoadFromBytes
  /// reads them back in the same order through one running offset.
  /// </summary>
  public byte[] CreateBytes() {
    HandleJsonCache();
    List<byte> data = new List<byte>();
    data.AddRange(ByteConversions.GetBytes(floats));
    data.AddRange(ByteConversions.GetBytes(ints));
    data.AddRange(ByteConversions.GetBytes(strings));
    data.AddRange(ByteConversions.GetBytes(floatList));
    data.AddRange(ByteConversions.GetBytes(intList));
    data.AddRange(ByteConversions.GetBytes(stringList));
    return data.ToArray();
  }

  /// <summary>
  /// Returns false for empty input or a read error. A personal blob, or the first shared one,
  /// replaces every store. A later shared blob is read into temporary float and int stores first
  /// and replaces the data only when its "data_version" is higher. Example: _nVersion 3, blob
  /// version 3 returns true with nothing changed; blob version 4 replaces all.
  /// </summary>
  public bool LoadFromBytes(byte[] bytes) {
    if (Utils.ArrayIsNullOrEmpty(bytes)) {
      return false;
    }
    int offset = 0;
    try {
      // The first shared load still has _nVersion -1, so it takes the personal branch and sets the
      // version there.
      if (IsShared && _nVersion != -1) {
        var tmpFloats = new Dictionary<string, ObscuredFloat>();
        var tmpInts = new Dictionary<string, ObscuredInt>();
        foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
          int offset2 = 0;
          var value = ByteConversions.ReadFloat(array.Value, ref offset2);
          tmpFloats.Add(array.Key, (ObscuredFloat)value);
        }
        bool bChanged = false;
        foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
          int offset2 = 0;
          int nVer = ByteConversions.ReadInt(array.Value, ref offset2);
          if (array.Key == "data_version") {
            // Returning here skips the strings and list sections, which leaves the offset unused.
            if (_nVersion >= nVer) {
              if (OnLoaded != null) {
                OnLoaded(this);
              }
              return true;
            }
            bChanged = true;
            _nVersion = nVer;
          }
          tmpInts.Add(array.Key, (ObscuredInt)nVer);
        }
        // A blob without "data_version" changes nothing and returns true without raising OnLoaded.
        if (!bChanged) {
          return true;
        }
        // Strings and lists are cleared here and filled again below from the same blob.
        jsonCache.Clear();
        floats.Clear();
        ints.Clear();
        strings.Clear();
        floatList.Clear();
        intList.Clear();
        stringList.Clear();
        floats = tmpFloats;
        ints = tmpInts;
      } else { // personal
        _nVersion = 0;
        jsonCache.Clear();
        floats.Clear();
        ints.Clear();
        strings.Clear();
        floatList.Clear();
        intList.Clear();
        stringList.Clear();
        // FLOATS
        foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
          int offset2 = 0;
          var value = ByteConversions.ReadFloat(array.Value, ref offset2);
          floats.Add(array.Key, (ObscuredFloat)value);
        }
        foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
          int offset2 = 0;
          int value = ByteConversions.ReadInt(array.Value, ref offset2);
          if (array.Key == "data_version") {
            _nVersion = value;
          }
          ints.Add(array.Key, (ObscuredInt)value);
        }
      }
      // Add throws on a repeated key. Any error is logged and false is returned, and sections
      // already read stay in place.
      foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
        string value = Encoding.UTF8.GetString(array.Value, 0, array.Value.Length);
        strings.Add(array.Key, (ObscuredString)value);
      }

      // FLOAT lists
      foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
        int offset2 = 0;
        floatList.Add(array.Key, ByteConversions.GetFloatListFromBytes(array.Value, ref offset2));
      }

      // INT lists
      foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
        int offset2 = 0;
        intList.Add(array.Key, ByteConversions.GetIntListFromBytes(array.Value, ref offset2));
      }

      // STRING lists
      foreach (KeyValuePair<string, byte[]> array in ByteConversions.GetDictionary(bytes, ref offset)) {
        int offset2 = 0;
        stringList.Add(array.Key, ByteConversions.GetStringListFromBytes(array.Value, ref offset2));
      }
      if (OnLoaded != null) {
        OnLoaded(this);
      }
      return true;
    } catch (Exception e) {
      Debug.LogException(e);
    }
    return false;
  }


  /// <summary>
  /// The default 1 applies when no "version" key was ever stored.
  /// </summary>
  public int GetVersion() {
    return GetInt("version", 1);
  }

  void SetVersion(int version) {
    SetInt("version", version);
  }

  /// <summary>
  /// Personal: asks with the local version, or -1 when AllowOldSave is set, so any server version
  /// counts as newer. If the server version is not newer (local 5, server 5), local data is kept
  /// and the callback gets true. With newer data under 5 bytes, AllowOldSave clears the data and
  /// adopts the server version. Otherwise the blob is loaded, its version set and the file saved.
  /// AllowOldSave is reset after every outcome.
  /// </summary>
  public void LoadFromBackend(System.Action<bool> callback) {
    if (!IsShared) {
      int version = AccountHelper.AllowOldSave ? -1 : GetVersion();
      Backend.Instance.Load(version, (loadResult) => {
        // Reflects only whether the backend request succeeded, not whether the data was applied.
        IsLoaded = loadResult.success;
        if (!loadResult.success) {
          callback(false);
          Debug.LogError("Cloud load failed:" + FriendlyName());
        } else if (loadResult.version <= version) {
          Debug.Log("Version mismatch: " + loadResult.version + " <= " + version);
          callback(true);
        } else if (loadResult.data == null || loadResult.data.Length < 5) {
          if (AccountHelper.AllowOldSave) {
            Debug.Log("Clear data after account changed, version: " + loadResult.version);
            ClearAll();
            SetVersion(loadResult.version);
          }
          Debug.Log("Cloud data was < 5 bytes");
          callback(true);
        } else if (!LoadFromBytes(loadResult.data)) {
          Debug.LogError("Cloud load failed from " + loadResult.data.Length + " bytes:" + FriendlyName());
          callback(false);
        } else {
          // Loading replaced the ints, including "version", with the blob's values, so the version
          // the server reported is written afterwards.
          SetVersion(loadResult.version);
          Save();
          callback(true);
        }
        AccountHelper.AllowOldSave = false;
      });
    } else { // Shared cloud player prefs
      Backend.Instance.LoadShared((loadResult) => {
        IsLoaded = loadResult.success;
        if (!loadResult.success) {
          callback(false);
          Debug.LogError("Cloud load failed:" + FriendlyName());
        } else if (loadResult.data == null || loadResult.data.Length < 5) {
          Debug.Log("Cloud data was " + (loadResult.data == null ? 0 : loadResult.data.Length) + " bytes");
          callback(true);
        } else if (!LoadFromBytes(loadResult.data)) {
          Debug.LogError("Cloud load failed from " + loadResult.data.Length + " bytes:" + FriendlyName());
          callback(false);
        } else {
          Save();
          callback(true);
        }
      });
    }
  }

  /// <summary>
  /// The version is raised before the local save and the upload, so both carry it. Example: no
  /// stored version reads as 1 and is saved as 2. The raised version stays even if the upload
  /// fails.
  /// </summary>
  public void SaveToBackend(System.Action<bool> callback = null) {
    if (!IsShared) {
      int version = GetVersion();
      version += 1;
      SetVersion(version);
      Save();
      Debug.Log("try to save version " + version);
      // CreateBytes runs again here, after the version change, to build the uploaded blob.
      Backend.Instance.Save(CreateBytes(), version, (json) => {
        if (json.success) {
          Debug.Log("Saved to backend:" + FriendlyName());
        }
        if (callback != null) {
          callback.Invoke(json.success);
        }
      });
    } else {
      Debug.LogError("Shared can be only saved in Editor");
      if (callback != null) {
        callback.Invoke(false);
      }
    }
  }

  /// <summary>
  /// Example: list [4, 7] with i 1 gives 7; i 2 gives defaultVal.
  /// </summary>
  public int GetIntFromList(string key, int i, int defaultVal = 0) {
    List<ObscuredInt> list = GetIntList(key);
    if (list.Count > i) {
      return list[i];
    } else {
      return defaultVal;
    }
  }

  /// <summary>
  /// Unless cleanAll is set, "backend_device" is read first and written back after DeleteAll. The
  /// in-memory stores are untouched, so a later Save writes the files again.
  /// </summary>
  public static void DeleteLocalFiles(bool cleanAll = false) {
    if (!cleanAll) {
      string id = PlayerPrefs.GetString("backend_device");
      PlayerPrefs.DeleteAll();
      PlayerPrefs.SetString("backend_device", id);
      PlayerPrefs.Save();
    } else {
      PlayerPrefs.DeleteAll();
      PlayerPrefs.Save();
    }
    string saveFilePath = Application.persistentDataPath + "/SharedCloudPlayerPrefs.save";
    if (File.Exists(saveFilePath)) {
      File.Delete(saveFilePath);
    }
    var path = Application.persistentDataPath + "/CloudPlayerPrefs.save";
    if (File.Exists(path)) {
      File.Delete(path);
    }
  }

  /// <summary>
  /// Gives the backend a new device id built from the device identifier plus a timestamp.
  /// </summary>
  public static void DeleteAndCreateDummyUser() {
    DeleteLocalFiles(cleanAll: true);
    PlayerPrefs.SetString("backend_device", SystemInfo.deviceUniqueIdentifier + Utils.Timestamp());
  }

  public static void DeleteAndCreateDummyUserWithoutTutorial() {
    DeleteLocalFiles(cleanAll: true);
    PlayerPrefs.SetString("backend_device", SystemInfo.deviceUniqueIdentifier + Utils.Timestamp());
    PlayerPrefs.SetInt("skip_tutorial", 1);
  }
}
