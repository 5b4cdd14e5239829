/*
 * Keeps the game's settings and progress in SaveData and stores them in a binary file through
 * BinaryFormatter. Both constructors start from the same defaults, and the deserialization
 * constructor then replaces each field found in the stream, one key at a time. Load reads the file
 * and falls back to defaults on a SerializationException. It then stamps the current version and
 * saves again, and Save passes the data on to Toolbox.LoadData. VersionDeserializationBinder
 * resolves each stream type against the running assembly first and rejects anything outside a
 * small set of primitive, enum, string, array, SaveData and generic collection types. Two private
 * helpers mirror some settings, stats and achievements through PlayerPrefs.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public class DataManager : MonoBehaviour
{
    void Start()
    {
    }
}

[Serializable()]
public class SaveData : ISerializable
{
    /// <summary>
    /// GetObjectData never writes this field, so every instance takes it from its constructor. Load
    /// compares the stored version against it.
    /// </summary>
    protected string current_version;
    public string version;
    public int difficulty;
    public string language;
    public int width;
    public int height;
    public bool fullscreen;
    public float music_volume;
    public float sound_volume;
    public int gamma;
    public bool friendly_fire;
    public bool show_hints;
    public bool display_crt;
    public CameraShake.ShakeForce shake_force;
    public bool rumble;
    public Dictionary<GameStats.StatType, int> stats;
    public Dictionary<GameAchievements.AchievementType, bool> achievements;
    public List<int> unlocked_levels;
    public List<int> unlocked_versus_levels;
    public List<int> unlocked_arena_levels;
    public List<Syringue.Type> unlocked_syringues;
    public List<Syringue.Display> unlocked_syringues_display;

    /// <summary>
    /// Builds a fresh default save. The width and height set below are later replaced by the first
    /// display's resolution.
    /// </summary>
    public SaveData()
    {
        current_version = "1.0.4";

        version = "1.0.0";
        difficulty = (int)Difficulties.Type.NORMAL;
        language = "ENG";
        width = 1920;
        height = 1080;
        fullscreen = true;
        music_volume = 1;
        sound_volume = 1;
        gamma = 100;
        show_hints = true;
        shake_force = CameraShake.ShakeForce.DEFAULT;
        rumble = true;

        stats = new Dictionary<GameStats.StatType, int>();
        achievements = new Dictionary<GameAchievements.AchievementType, bool>();

        // A new save unlocks Global.level_start_id plus level 1, and one entry each for versus,
        // arena, syringe type and syringe display.
        unlocked_levels = new List<int>()
        {
            Global.level_start_id,
            1
        };

        unlocked_versus_levels = new List<int>()
        {
            Global.level_start_id
        };

        unlocked_arena_levels = new List<int>()
        {
            Global.level_start_id
        };

        unlocked_syringues = new List<Syringue.Type>()
        {
            Syringue.Type.KREMLIN_COLONEL
        };

        unlocked_syringues_display = new List<Syringue.Display>()
        {
            Syringue.Display.DEFAULT
        };

        // Overrides the 1920x1080 default with the primary display's system resolution. The
        // deserialization constructor does not do this, so a save missing these keys keeps
        // 1920x1080.
        width = Display.displays[0].systemWidth;
        height = Display.displays[0].systemHeight;
    }

    /// <summary>
    /// BinaryFormatter calls this for ISerializable types. The defaults are repeated so that keys
    /// absent from an older save leave their fields at a usable value instead of empty.
    /// </summary>
    public SaveData(SerializationInfo info, StreamingContext ctxt)
    {
        current_version = "1.0.4";

        version = "1.0.0";
        difficulty = (int)Difficulties.Type.NORMAL;
        language = "ENG";
        width = 1920;
        height = 1080;
        fullscreen = true;
        music_volume = 1;
        sound_volume = 1;
        gamma = 100;
        show_hints = true;
        shake_force = CameraShake.ShakeForce.DEFAULT;
        rumble = true;

        stats = new Dictionary<GameStats.StatType, int>();
        achievements = new Dictionary<GameAchievements.AchievementType, bool>();

        unlocked_levels = new List<int>()
        {
            Global.level_start_id,
            1
        };

        unlocked_versus_levels = new List<int>()
        {
            Global.level_start_id
        };

        unlocked_arena_levels = new List<int>()
        {
            Global.level_start_id
        };

        unlocked_syringues = new List<Syringue.Type>()
        {
            Syringue.Type.KREMLIN_COLONEL
        };

        unlocked_syringues_display = new List<Syringue.Display>()
        {
            Syringue.Display.DEFAULT
        };

        // Each read has its own try, because GetValue throws SerializationException for a missing
        // key. A missing key leaves only that field at its default, and the remaining keys still
        // load.
        try
        {
            version = (string)info.GetValue("version", typeof(string));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            difficulty = (int)info.GetValue("difficulty", typeof(int));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            language = (string)info.GetValue("language", typeof(string));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            fullscreen = (bool)info.GetValue("fullscreen", typeof(bool));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            width = (int)info.GetValue("width", typeof(int));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            height = (int)info.GetValue("height", typeof(int));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            music_volume = (float)info.GetValue("music_volume", typeof(float));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            sound_volume = (float)info.GetValue("sound_volume", typeof(float));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            gamma = (int)info.GetValue("gamma", typeof(int));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            friendly_fire = (bool)info.GetValue("friendly_fire", typeof(bool));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            show_hints = (bool)info.GetValue("show_hints", typeof(bool));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            display_crt = (bool)info.GetValue("display_crt", typeof(bool));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            // The key is "shake", not the field name, and it must match GetObjectData. The value
            // is read as the enum and then cast through int.
            shake_force = (CameraShake.ShakeForce)(int)info.GetValue("shake", typeof(CameraShake.ShakeForce));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            rumble = (bool)info.GetValue("rumble", typeof(bool));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            // A stored collection replaces the default one wholesale. A saved unlocked_levels list
            // without level 1, for example, stays without it.
            stats = (Dictionary<GameStats.StatType, int>)info.GetValue("stats", typeof(Dictionary<GameStats.StatType, int>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            achievements = (Dictionary<GameAchievements.AchievementType, bool>)info.GetValue("achievements", typeof(Dictionary<GameAchievements.AchievementType, bool>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            unlocked_levels = (List<int>)info.GetValue("unlocked_levels", typeof(List<int>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            unlocked_versus_levels = (List<int>)info.GetValue("unlocked_versus_levels", typeof(List<int>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            unlocked_arena_levels = (List<int>)info.GetValue("unlocked_arena_levels", typeof(List<int>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            unlocked_syringues = (List<Syringue.Type>)info.GetValue("unlocked_syringues", typeof(List<Syringue.Type>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }

        try
        {
            unlocked_syringues_display = (List<Syringue.Display>)info.GetValue("unlocked_syringues_display", typeof(List<Syringue.Display>));
        }
        catch (SerializationException se)
        {
            Debug.LogWarning(se.ToString());
        }
    }

    /// <summary>
    /// Writes every persisted field by name. Renaming a key here without also changing the
    /// deserialization constructor makes that field fall back to its default on the next load.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("version", version);
        info.AddValue("difficulty", difficulty);
        info.AddValue("language", language);
        info.AddValue("fullscreen", fullscreen);
        info.AddValue("width", width);
        info.AddValue("height", height);
        info.AddValue("music_volume", music_volume);
        info.AddValue("sound_volume", sound_volume);
        info.AddValue("gamma", gamma);
        info.AddValue("friendly_fire", friendly_fire);
        info.AddValue("show_hints", show_hints);
        info.AddValue("display_crt", display_crt);
        info.AddValue("shake", shake_force);
        info.AddValue("rumble", rumble);
        info.AddValue("stats", stats);
        info.AddValue("achievements", achievements);
        info.AddValue("unlocked_levels", unlocked_levels);
        info.AddValue("unlocked_versus_levels", unlocked_versus_levels);
        info.AddValue("unlocked_arena_levels", unlocked_arena_levels);
        info.AddValue("unlocked_syringues", unlocked_syringues);
        info.AddValue("unlocked_syringues_display", unlocked_syringues_display);
    }

    /// <summary>
    /// Serializes this object into the save file using the same binder as Load, closes the stream,
    /// and then makes this object the game's active data.
    /// </summary>
    public void Save()
    {
        //The name of the file that will store our data example : Savegame.nekro


        Stream stream;

        //First we create a stream
        //Create a file

        stream = File.Open("Savegame.nekro", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

        //We will serialize our data with a Binary way(you can do it in other format)   
        BinaryFormatter formatter = new BinaryFormatter();

        //So we will use the BinaryFormatter in C# to serialize our file
        formatter.Binder = new VersionDeserializationBinder();

        //We serialize the file. Parameters : Stream to serialize in, object to serialiaze
        formatter.Serialize(stream, this);

        //We close the stream

        stream.Close();

        // Every save also pushes the values back into Toolbox.
        Toolbox.LoadData(this);
    }

    /// <summary>
    /// Charge notre jeu et renvoi les infos enregiestrées
    /// </summary>
    /// <returns>Les données de la partie enregistrée</returns>
    public SaveData Load()
    {
        // These defaults are what the game gets whenever the file cannot be deserialized.
        SaveData data = new SaveData();


        // Only SerializationException is handled here, so an IO error while opening the file
        // reaches the caller. A rejected type from the binder counts as unreadable.
        try
        {
            //We will need a stream
            Stream stream;

            //We open the file
            stream = File.Open("Savegame.nekro", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

            //We open the formatter that will deserialize our file
            BinaryFormatter formatter = new BinaryFormatter();

            //So we will use the BinaryFormatter in C# to serialize the file
            formatter.Binder = new VersionDeserializationBinder();

            //We deserialize it
            data = (SaveData)formatter.Deserialize(stream);
            //We close the file
            stream.Close();

            // Toolbox gets the loaded data here, and again in Save after the version stamp below.
            Toolbox.LoadData(data);
        }
        catch (SerializationException se)
        {
            // Keep an existing save file untouched when it cannot be read
            if (new FileInfo("Savegame.nekro").Length > 0)
            {
                // For a non-empty file, the defaults are used for this session and returned before
                // the re-save, so the file on disk is not rewritten. An empty file, such as the
                // one OpenOrCreate makes on a first run, falls through instead and gets saved with
                // defaults.
                Debug.LogWarning(se.ToString());
                Toolbox.LoadData(data);
                return data;
            }
        }

        // Trace of a first run: the empty file fails to deserialize, version "1.0.0" differs from
        // current_version and is replaced, and data.Save writes the file.
        if (data.version != current_version)
        {
            data.version = current_version;
        }

        data.Save();

        //We return it to the variable so we can use it on our code
        return data;
    }

    private void SavePS4UsingPlayerPrefs()
    {
        // Booleans are stored as 1 or 0. Stats use the key "Stats" plus the enum name,
        // achievements use "Achievement" plus the enum name, and PlayerPrefs.Save flushes them.
        PlayerPrefs.SetFloat("MusicVolume", music_volume);
        PlayerPrefs.SetFloat("SoundVolume", sound_volume);
        PlayerPrefs.SetInt("Gamma", gamma);
        int friendly_fire_value = friendly_fire ? 1 : 0;
        PlayerPrefs.SetInt("FriendlyFire", friendly_fire_value);
        int show_hints_value = show_hints ? 1 : 0;
        PlayerPrefs.SetInt("ShowHints", show_hints_value);
        PlayerPrefs.SetInt("Difficulty", difficulty);
        PlayerPrefs.SetString("Language", language);

        foreach (KeyValuePair<GameStats.StatType, int> stat in stats)
        {
            PlayerPrefs.SetInt("Stats" + stat.Key.ToString(), stat.Value);
        }

        foreach (KeyValuePair<GameAchievements.AchievementType, bool> pair in achievements)
        {
            int achievement_value = pair.Value ? 1 : 0;
            PlayerPrefs.SetInt("Achievement" + pair.Key.ToString(), achievement_value);
        }

        PlayerPrefs.Save();
    }

    private void LoadPS4UsingPlayerPrefs(SaveData data)
    {
        // Each read falls back to the value already on data when the key is absent. Friendly fire
        // defaults to off and hints default to on.
        data.music_volume = PlayerPrefs.GetFloat("MusicVolume", data.music_volume);
        data.sound_volume = PlayerPrefs.GetFloat("SoundVolume", data.sound_volume);
        data.gamma = PlayerPrefs.GetInt("Gamma", data.gamma);
        data.friendly_fire = (PlayerPrefs.GetInt("FriendlyFire", 0) == 1) ? true : false;
        data.show_hints = (PlayerPrefs.GetInt("ShowHints", 1) == 1) ? true : false;
        data.difficulty = PlayerPrefs.GetInt("Difficulty", data.difficulty);
        data.language = PlayerPrefs.GetString("Language", data.language);

        foreach (KeyValuePair<GameStats.StatType, int> pair in data.stats)
        {
            int stat = PlayerPrefs.GetInt("Stats" + pair.Key.ToString(), -1);
            if (stat != -1)
            {
                data.stats[pair.Key] = stat;
            }
        }

        // Every achievement except NONE gets an entry, and absent keys read as locked, so any
        // value already in data.achievements is overwritten.
        GameAchievements.AchievementType[] achievements = Enum.GetValues(typeof(GameAchievements.AchievementType)) as GameAchievements.AchievementType[];
        foreach (GameAchievements.AchievementType achievement in achievements)
        {
            if (achievement == GameAchievements.AchievementType.NONE)
            {
                continue;
            }

            bool unlocked = (PlayerPrefs.GetInt("Achievement" + achievement.ToString(), 0) == 1);
            data.achievements[achievement] = unlocked;
        }
    }
}

public sealed class VersionDeserializationBinder : SerializationBinder
{

    /// <summary>
    /// Looks the type name up in the running assembly first, so types recorded under another
    /// assembly name still resolve. It falls back to the recorded assembly. For example, SaveData
    /// stored under an older assembly name binds to the current SaveData.
    /// </summary>
    public override Type BindToType(string assemblyName, string typeName)
    {

        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {

            Type typeToDeserialize = null;

            string executingAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;

            // The following line of code returns the type. 
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, executingAssemblyName));

            if (typeToDeserialize == null)
            {
                typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            }

            // An unresolved or rejected type throws SerializationException, which Load handles
            // like any unreadable file.
            if (typeToDeserialize == null || !IsAllowedType(typeToDeserialize))
            {
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }

            return typeToDeserialize;
        }

        return null;

    }

    /// <summary>
    /// Checks types recursively: arrays by their element type, and generic types only when defined
    /// in System.Collections.Generic in the List&lt;&gt; assembly with every type argument allowed.
    /// Dictionary&lt;GameStats.StatType, int&gt; passes because an enum and int are allowed. Any
    /// other class fails.
    /// </summary>
    private static bool IsAllowedType(Type type)
    {
        if (type.IsArray)
        {
            return IsAllowedType(type.GetElementType());
        }

        if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(SaveData))
        {
            return true;
        }

        if (type.IsGenericType && type.Assembly == typeof(List<>).Assembly && type.Namespace == "System.Collections.Generic")
        {
            foreach (Type argument in type.GetGenericArguments())
            {
                if (!IsAllowedType(argument))
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

}
