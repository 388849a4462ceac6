/*
 * Builds a randomized room as nested string-keyed dictionaries from a JSON master of thing
 * definitions, working backward from a goal thing through a chain of locks and keys. LoadMaster
 * fills the static tables (things, color and code sets, hint and dummy lists) and must run before
 * any room is made, since a Context picks from colorSets in its constructor. A Context holds one
 * attempt's state: the seeded randomizer, the child-to-parent map, the open placement slots
 * (EntrySlot) and the usage counters. MakeRoomDictionaryAsync places the goal, then alternates
 * MakeLock and MakeKeyList once per step, each new key becoming the target of the next lock, and
 * rebuilds with the next seed when a step fails. The finished tree is left in the static roomdic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

public class Generater2
{
    /// <summary>
    /// Thing definitions keyed by name; as a SortedDictionary it is iterated in name order, so the
    /// hint lists, the dummy list and the UsedLock keys always come out in the same order for the
    /// same master data.
    /// </summary>
    static SortedDictionary<string, ThingInfo> things = new SortedDictionary<string, ThingInfo>();
    /// <summary>
    /// Color values from the master's Colors list; MakeRandomColorSlot reads its first codeMax
    /// entries, so it must hold at least that many (6 in the Color key branch).
    /// </summary>
    static List<object> colors = new List<object>();
    /// <summary>
    /// Each element is a dictionary from color type to a list of colors; every Context picks one at
    /// random as its ColorSet.
    /// </summary>
    static List<object> colorSets = new List<object>();

    /// <summary>
    /// Names of things whose ColorHints value is above zero; the Color key branch of MakeKeyList
    /// searches it for a thing whose hint count equals the lock's SlotNum.
    /// </summary>
    static List<string> colorHints = new List<string>();
    /// <summary>
    /// Names of things whose SliderHints value is above zero; the Slider key branch searches it for
    /// a thing whose count equals the lock's SlotNum.
    /// </summary>
    static List<string> sliderHints = new List<string>();
    /// <summary>
    /// Raw code-set objects with code, shuffle, max and font members; Context.CodeSet holds one
    /// processed string per element at the same index, which MakeKeyList and PostProc rely on when
    /// they pick a set number.
    /// </summary>
    static List<object> codeSets = new List<object>();

    /// <summary>
    /// Named groups of thing names; ReadThingList replaces a group name by its members, so this
    /// must be filled before any ThingInfo is built.
    /// </summary>
    static SortedDictionary<string, List<object>> thingSets = new SortedDictionary<string, List<object>>();

    /// <summary>
    /// Things that are not Important and are listed in some other thing's Entrys; MakeDummyObjects
    /// draws filler from it.
    /// </summary>
    static List<string> dummyList = new List<string>();

    /// <summary>
    /// Buffer for log text, written to the console by LogOut and discarded by LogClear.
    /// </summary>
    static StringBuilder logstr = new StringBuilder();

    /// <summary>
    /// Appends without a line break, so the message runs on into whatever is logged next.
    /// </summary>
    public static void LogError(string mes)
    {
        logstr.Append(mes);
    }

    public static void Log(string mes)
    {
        logstr.AppendLine(mes);
    }

    public static void LogOut()
    {
        // The whole buffer goes out as one Debug.Log entry, then a fresh buffer starts.
        Debug.Log(logstr.ToString());
        logstr = new StringBuilder();
    }

    public static void LogClear()
    {
        logstr = new StringBuilder();
    }

    /// <summary>
    /// Order matters: ThingSets are loaded before any ThingInfo, because ReadThingList expands set
    /// names while parsing; a thing with a Class member also needs its base thing already present
    /// in things, or the lookup in the ThingInfo constructor throws. The three name lists are only
    /// appended to here, so each call adds to what earlier calls left.
    /// </summary>
    public static void LoadMaster(string masterJson)
    {
        Dictionary<string, object> m = Json.Deserialize(masterJson) as Dictionary<string, object>;

        // The indexer throws KeyNotFoundException if Colors, ColorSets or CodeSets is missing; a
        // member of another type becomes null through the cast.
        colors = m["Colors"] as List<object>;
        colorSets = m["ColorSets"] as List<object>;
        codeSets = m["CodeSets"] as List<object>;


        // ThingSets is optional; a set with the same name as an earlier one replaces it.
        Dictionary<string, object> setdic = Lannedex.Util.JsonPath.getDictionary(m, "ThingSets", null);
        if(setdic != null)
        {
            foreach(KeyValuePair<string, object> p in setdic)
            {
                thingSets[p.Key] = p.Value as List<object>;
            }
        }

        // A master without Things leaves the thing table and the name lists as they were.
        Dictionary<string, object> tdic = m["Things"] as Dictionary<string, object>;
        if (tdic != null)
        {
            foreach (string t in tdic.Keys)
            {
                things[t] = new ThingInfo(t, tdic[t] as Dictionary<string, object>);
            }

            // Second pass, run only after every ThingInfo exists, because SetReEntrys writes
            // reverse links into the child things it names.
            foreach (KeyValuePair<string, ThingInfo> p in things)
            {
                p.Value.SetReEntrys(things);
                // Things named in a non-Outside entry of a thing that has Locks are marked
                // recursiveLockable, which lets FindEntrySlot and MakeReverseEntry accept them as
                // holders of a primary key even though they cannot be locked themselves.
                if(p.Value.locks != null && p.Value.entrys != null)
                {
                    foreach (ThingInfo.Entry et in p.Value.entrys)
                    {
                        if (!et.outside)
                        {
                            foreach (string thitem in et.things)
                            {
                                things[thitem].recursiveLockable = true;
                            }
                        }
                    }
                }
                // ColorHints and SliderHints read -1 when absent, so only things with a positive
                // count join the hint lists.
                if (p.Value.colorHints > 0)
                {
                    colorHints.Add(p.Key);
                }
                if (p.Value.sliderHints > 0)
                {
                    sliderHints.Add(p.Key);
                }
            }

            // Third pass: type is set by AddReEntry during the second pass, so the dummy list can
            // only be built once all reverse links exist.
            foreach (KeyValuePair<string, ThingInfo> p in things)
            {
                if(!p.Value.important && p.Value.type == ThingInfo.ReType.Entrys)
                {
                    dummyList.Add(p.Key);
                }
            }
        }
    }

    /// <summary>
    /// Reads the static roomdic, so it reflects the room under construction. Returns 0 as soon as
    /// any Wall part has no entries, otherwise the smallest entry count over all walls; a room with
    /// no Wall parts yields 10000. Example: walls with 3 and 1 entries give 1; walls with 3 and
    /// none give 0.
    /// </summary>
    static int GetMinimumWallEntrys()
    {
        int minLen = 10000;
        foreach (object p in Lannedex.Util.JsonPath.getList(roomdic, "Parts", null))
        {
            if (Lannedex.Util.JsonPath.getString(p, "Thing", string.Empty) == "Wall")
            {
                List<object> entrys = Lannedex.Util.JsonPath.getList(p, "Entrys", null);
                        
                if(entrys == null || entrys.Count == 0)
                {
                    return 0;
                }else if(entrys.Count < minLen)
                {
                    minLen = entrys.Count;
                }
                        
            }
        }

        return minLen;
    }

    /// <summary>
    /// One chain to build: target is the thing name the innermost lock protects, and level is the
    /// number of lock-and-key steps stacked on it.
    /// </summary>
    struct GoalInfo
    {
        public string target;
        public int level;
        public GoalInfo(string t, int l)
        {
            target = t;
            level = l;
        }
    }

    /// <summary>
    /// Builds each goal's chain backward: the target is placed first, then each step wraps the
    /// current key in a lock and makes keys for it, and the first new key becomes the next step's
    /// target. Yields the share of steps done over the sum of all levels, and 1 at the end; any
    /// failure ends the sequence without the 1, which the caller treats as a failed attempt.
    /// Example: one goal of level 4 yields 0.025, 0.125, 0.225, then 0.275, and so on up to 1.
    /// </summary>
    static IEnumerable<float> MakeLockAndKeys(Context ctx, Dictionary<string, object> room, GoalInfo[] goals)
    {
        int total = 0;
        int count = 0;
        for (int i = 0; i < goals.Length; i++)
        {
            total += goals[i].level;
        }

        for (int i = 0; i < goals.Length; i++)
        {
            Log("MakeLockAndKeys:" + goals[i].target);
            // Placed as a primary key at depth 0, so the first MakeLock finds a lockable holder
            // above it.
            Dictionary<string, object> keyobj = ctx.MakeReverseEntry(goals[i].target, true, 0);
            if (keyobj == null){
                LogError("** MakeReverseEntry失敗！" + goals[i].target);
                yield break;
            }
            keyobj["Goal"] = true;
            // SetUid appends a null slot to Uids for the new uid, so the last slot belongs to this
            // key and is labelled with the goal's name.
            ctx.SetUid(keyobj);
            ctx.Uids[ctx.Uids.Count-1] = goals[i].target;

            for(int j=0;j<goals[i].level;j++)
            {
                yield return (count+0.1f)/total;
                // MakeLock finds the nearest lockable holder of keyobj and either uses that holder
                // as the lock or adds a lock thing to it.
                Dictionary<string, object> lockobj = ctx.MakeLock(keyobj);
                if (lockobj == null)
                {
                    LogError("** MakeLock失敗！" + keyobj["Thing"].ToString());
                    yield break;
                }

                yield return (count + 0.5f) / total;
                // Only the last level passes isPrimaryKey false, so the final key can sit
                // anywhere.
                List<object> keylist = ctx.MakeKeyList(lockobj, j + 1 < goals[i].level, j);
                if (keylist == null || keylist.Count == 0)
                {
                    LogError("** MakeKeyList失敗！" + lockobj["Thing"].ToString());
                    yield break;
                }
                // Only the first key continues the chain; other keys from the same lock (extra
                // strings or marks) stay where they were placed and get no lock of their own.
                keyobj = keylist[0] as Dictionary<string, object>;

                yield return (count + 0.9f) / total;

                count++;
            }
        }

        yield return 1;
        
    }

    /// <summary>
    /// Loops without end: each pass builds a fresh Context and room, and when the chain fails the
    /// seed moves up by one and the room is rebuilt. The caller must stop enumerating once it
    /// receives a value of 1 or more, since continuing runs past the chain's end into the retry
    /// branch and builds another room. Other values are progress; 0.99 repeats while walls are
    /// being filled.
    /// </summary>
    public static IEnumerable<float> MakeRoomDictionaryAsync(int level, int seed = -1)
    {
        while (true)
        {
            // level / 100 becomes the Context's normalized level; a negative level gives a
            // negative value, which the Context replaces with a random one.
            Context ctx = new Context(seed, level / 100f);
            // The room is made with no entry and no parent; being the first object given a uid, it
            // gets uid 0, and its Uids slot holds the plain name.
            roomdic = ctx.MakeThing("Room", null, null);
            ctx.SetUid(roomdic);
            ctx.Uids[0] = "Room";
            int exit;

            // Number of lock steps. Levels 1 to 4 give level + 1; from 5 up the count follows 5 +
            // (1 - (1 - level/100)^4) * 20, truncated: level 5 gives 8, level 50 gives 23, level
            // 100 gives 25. Level 0 or below draws from random.Range(10, 15).
            if (level > 0)
            {
                if(level < 5)
                {
                    exit = 1 + level;
                }else{
                    exit = (int)(5.0 + (1 - System.Math.Pow(1 - level / 100.0, 4)) * 20);
                }
            }
            else
            {
                exit = ctx.random.Range(10, 15);
            }

            // Ten filler placements before the chain add holders whose slots the chain's keys and
            // locks can then use.
            ctx.MakeDummyObjects(10);
            foreach (float lv in MakeLockAndKeys(ctx, roomdic, new GoalInfo[]{new GoalInfo("Exit", exit)}))
            {
                Log("Making...:" + lv);

                // Final step: prune dead-end holders, then add filler until every Wall part has at
                // least one entry, then write lighting, the Uids table, the seed and the usage
                // counts onto the room.
                if (lv >= 1)
                {
                    ctx.RemoveUnnecessaryThings();
                    while(GetMinimumWallEntrys() == 0)
                    {
                        yield return 0.99f;
                        ctx.MakeDummyObjects(1);
                    }

                    // Intensity and ambient always sum to 1; a draw of 0.4 gives ambient 0.6.
                    float light = (float)ctx.random.Range(0.3, 0.5);
                    float ambient = 1 - light;
                    roomdic["Ambient"] = ambient;
                    roomdic["Intensity"] = light;
                    roomdic["LockKeys"] = ctx.Uids;
                    roomdic["Seed"] = ctx.seed;

                    // Only lock types used at least once are exported; all key counts are
                    // exported, since UsedKey only gains an entry when a key type is used.
                    Dictionary<string, object> usedlock = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, int> p in ctx.UsedLock)
                    {
                        if (p.Value > 0)
                        {
                            usedlock[p.Key] = p.Value;
                        }
                    }
                    Dictionary<string, object> usedkey = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, int> p in ctx.UsedKey)
                    {
                        usedkey[p.Key] = p.Value;
                    }
                    roomdic["UsedLock"] = usedlock;
                    roomdic["UsedKey"] = usedkey;

                }

                // Flushed after every step, so each Debug.Log entry covers one step of generation.
                LogOut();

                yield return lv;
            }

            LogError("**************** room 生成失敗！再生成を試みる **************** Seed:" + ctx.seed);
            // The next attempt starts from the seed just tried plus one, so a retry sequence can
            // be repeated from its first seed.
            seed = ctx.seed + 1;
            LogClear();
        }
    }

    /// <summary>
    /// The room built by the current Context; GetMinimumWallEntrys reads it and MakeRoomDictionary
    /// returns it by reference, and each new generation points this field at a new room.
    /// </summary>
    public static Dictionary<string, object> roomdic = null;

    /// <summary>
    /// Drives the generator to completion in one call and returns the room once progress reaches 1.
    /// </summary>
    public static Dictionary<string, object> MakeRoomDictionary(int level, int seed = -1)
    {
        foreach (float p in MakeRoomDictionaryAsync(level, seed))
        {
            if (p >= 1) return roomdic;
        }
        return null;
    }

    /// <summary>
    /// Builds up to 500 full rooms and keeps the first whose serialized JSON contains the thing
    /// name in quotes anywhere, as a Thing value or any other string. With a non-negative seed each
    /// try starts one seed later; a negative seed lets every try draw its own random seed. If all
    /// tries miss, a bare room is built and the thing is placed directly without locks.
    /// </summary>
    public static Dictionary<string, object> MakeDebugRoomDictionary(string thingName, int level, int seed)
    {
        for(int i = 0; i < 500; i++)
        {
            Dictionary<string, object> phase1_roomdic = MakeRoomDictionary(level, seed);
            if(phase1_roomdic != null && Lannedex.Util.JsonPath.objectToJson(phase1_roomdic).IndexOf("\"" + thingName + "\"") >= 0)
            {
                return phase1_roomdic;
            }
            else
            {
                if (phase1_roomdic == null)
                {
                    LogError("Room生成失敗：再生成 " + seed);
                }
                else
                {
                    LogError("Room生成成功：指定things生成失敗 " + thingName);
                }
                if(seed >= 0) seed++;
            }
        }

        // Fallback room: only the Room, the requested thing and whatever holders MakeReverseEntry
        // creates for it, with a darker ambient and no Intensity, lock table or seed.
        Context context = new Context(seed, level / 100f);
        Dictionary<string, object> phase2_roomdic  = context.MakeThing("Room", null, null);
        context.SetUid(phase2_roomdic);
        context.Uids[0] = "Room";

        // Non-primary placement, so no lockable holder is required.
        Dictionary<string, object> thingobj = context.MakeReverseEntry(thingName, false, 0);
        if (thingobj != null)
        {
            context.SetUid(thingobj);
            // A String thing gets fixed text here, since no key code fills it.
            if (thingName == "String")
            {
                thingobj["String"] = "XXXX";
            }
        }

        phase2_roomdic["Ambient"] = (float)context.random.Range(0.05, 0.25);

        LogOut();

        return phase2_roomdic;
    }

    /// <summary>
    /// Returns null for unknown names instead of throwing.
    /// </summary>
    public static ThingInfo GetThing(string name)
    {
        if (things.ContainsKey(name))
        {
            return things[name];
        }
        return null;
    }

    /// <summary>
    /// Parsed form of one master thing definition; raw keeps the merged JSON so later code can read
    /// members this class does not parse.
    /// </summary>
    public class ThingInfo
    {
        public Dictionary<string, object> raw;
        public string name;
        /// <summary>
        /// Read from raw on every access; -1 when missing.
        /// </summary>
        public int colorHints { get { return Lannedex.Util.JsonPath.getInt(raw, "ColorHints", -1); } }
        public int sliderHints { get { return Lannedex.Util.JsonPath.getInt(raw, "SliderHints", -1); } }
        /// <summary>
        /// Which kind of list names this thing inside other things: Entrys, Locks or Parts. Set by
        /// the first AddReEntry and stays Unknown for things no other thing lists.
        /// </summary>
        public ReType type;
        /// <summary>
        /// entrys are slots where other things can be placed inside this one, locks the lock things
        /// that can be added to it, parts the sub-objects always built with it; each is null when
        /// the member is absent.
        /// </summary>
        public List<Entry> entrys;
        public List<Entry> locks;
        public List<Entry> parts;
        /// <summary>
        /// Reverse links: each thing whose lists name this one, mapped to the entry that names it.
        /// Stays null until the first link, so null means nothing can hold this thing.
        /// </summary>
        public Dictionary<ThingInfo, Entry> rentrys;
        /// <summary>
        /// Key types that open this thing when it is itself a lock, with set names expanded.
        /// </summary>
        public List<string> unlocks;
        public Vector3 offset;
        public Vector3 size;
        public Vector3 randRot;
        public bool important;
        public string colorType;
        /// <summary>
        /// Three decimal digits, one per axis (x, y, z), each a limitPos mode used for grid
        /// placement; a missing or zero Permission becomes 711, and 777 skips the limit step.
        /// </summary>
        public int limitFlag;
        /// <summary>
        /// True when this thing sits in a non-Outside entry of some thing with Locks; set by
        /// LoadMaster.
        /// </summary>
        public bool recursiveLockable;

        public enum ReType
        {
            Unknown,Entrys, Locks, Parts
        }
        /// <summary>
        /// One item of an Entrys, Locks or Parts list with its placement data. size and step
        /// describe a grid of cells for EntrySlot; the pad of the entry a thing was placed through
        /// narrows the x range of that thing's own slots.
        /// </summary>
        public class Entry
        {
            public Dictionary<string, object> raw;
            public List<string> things;
            public Vector3 pos, rot, scl;
            public Vector2 pad;

            /// <summary>
            /// Read from raw on every access; zero when missing.
            /// </summary>
            public Vector3 randRot { get { return Lannedex.Util.JsonPath.getVector3(raw, "RandRot", Vector3.zero); } }
            public Vector3 size, step;

            public string name;// 配置位置にNameを指定する
            /// <summary>
            /// under and outside are copied onto created objects; outside also keeps a holder from
            /// counting as lockable for what it holds, and requiredPrimary reserves the entry for
            /// primary keys in MakeReverseEntry.
            /// </summary>
            public bool under, outside, requiredPrimary;
            /// <summary>
            /// Objects made through an entry with a group above zero get a Group member, which
            /// links them when slots are closed.
            /// </summary>
            public int group = 0;
        }
        /// <summary>
        /// Data from a Focus member: center, height and length stay zero when dic is null, and
        /// eventType reads Event on every access.
        /// </summary>
        public class Focus
        {
            private Dictionary<string, object> raw;
            public Vector3 center;
            public float height;
            public float length;

            public string eventType { get { return Lannedex.Util.JsonPath.getString(raw, "Event", string.Empty); } }

            public Focus(Dictionary<string, object> dic)
            {
                raw = dic;
                if (dic != null)
                {
                    center = ReadVector3(dic, "Center");
                    height = ReadNumber(dic, "Height");
                    length = ReadNumber(dic, "Length");
                }
            }
       }

        /// <summary>
        /// Data from an Open member: position, rotation and the Opened string, empty when absent.
        /// </summary>
        public class Openable
        {
            public Dictionary<string, object> raw;
            public Vector3 position;
            public Vector3 rotation;
            public string opened;
            public Openable(Dictionary<string, object> dic)
            {
                raw = dic;
                if (dic != null)
                {
                    position = ReadVector3(dic, "Pos");
                    rotation = ReadVector3(dic, "Rot");
                    opened = Lannedex.Util.JsonPath.getString(dic, "Opened", string.Empty);
                }
            }
        }

        /// <summary>
        /// Data from a Getable member; center is stored divided by Scale, so a Center of (2, 0, 0)
        /// with Scale 2 becomes (1, 0, 0).
        /// </summary>
        public class Getable
        {
            public Dictionary<string, object> raw;
            public Vector3 center;
            public Vector3 rotation;
            public float scale;
            public Getable(Dictionary<string, object> dic)
            {
                raw = dic;
                if (dic != null)
                {
                    center = ReadVector3(dic, "Center");
                    rotation = ReadVector3(dic, "Rot");
                    scale = ReadNumber(dic, "Scale");
                    center /= scale;
                }
            }
        }

        public Focus focus;
        public Openable openable;
        public Getable getable;


        /// <summary>
        /// A Class member names a base thing: a copy of its raw JSON, made by copyObject, has this
        /// body merged into it, and parsing then reads the merged result. The base must already be
        /// in Generater2.things, or the lookup throws.
        /// </summary>
        public ThingInfo(string name_, Dictionary<string, object> body)
        {
            if (body.ContainsKey("Class"))
            {
                Dictionary<string, object> newbody = Lannedex.Util.JsonPath.copyObject(Generater2.things[body["Class"].ToString()].raw) as Dictionary<string, object>;
                Lannedex.Util.JsonPath.mergeDictionary(newbody, body);
                body = newbody;
            }

            raw = body;
            name = name_;
            recursiveLockable = false;
            entrys = ReadEntryList(body, "Entrys");
            locks = ReadEntryList(body, "Locks");
            parts = ReadEntryList(body, "Parts");

            offset = ReadVector3(body, "Offset");
            size = ReadVector3(body, "Size");
            randRot = ReadVector3(body, "RandRot");

            unlocks = ReadThingList(body, "Unlocks");

            // The float Permission is truncated by the cast.
            limitFlag = (int)ReadNumber(body, "Permission");

            // Important only needs the key to exist; its value is ignored.
            important = body.ContainsKey("Important");
            if (body.ContainsKey("ColorType"))
            {
                colorType = body["ColorType"].ToString();
            }
            else
            {
                // Without ColorType the thing looks up colors under its own name.
                colorType = name;
            }

            if (limitFlag == 0)
            {
                limitFlag = 711;
            }

            if (body.ContainsKey("Focus"))
            {
                focus = new Focus(body["Focus"] as Dictionary<string, object>);
            }

            if (body.ContainsKey("Open"))
            {
                openable = new Openable(body["Open"] as Dictionary<string, object>);
            }

            if (body.ContainsKey("Getable"))
            {
                getable = new Getable(body["Getable"] as Dictionary<string, object>);
            }


        }

        /// <summary>
        /// Records that ent lists this thing through enval. The first call fixes type; a later call
        /// of another kind is logged and ignored. A holder already recorded keeps its first entry,
        /// and a clash in the Outside flag is only logged. Example: a thing first listed in some
        /// Entrys and later in some Parts keeps type Entrys and drops the Parts link.
        /// </summary>
        private void AddReEntry(ThingInfo ent, Entry enval, ReType tp)
        {
            if(rentrys == null)
            {
                rentrys = new Dictionary<ThingInfo, Entry>();
                type = tp;
            }

            if (type != tp)
            {
                LogError("ReType 重複エラー: " + name + "(" + type + "):" + ent.name + ":(" + tp + ")");
                return;
            }

            if (rentrys.ContainsKey(ent))
            {
                if (rentrys[ent].outside != enval.outside)
                {
                    LogError("AddReEntry Outsideの状態が違うものが登録！！！" + name + "(" + type + "):" + ent.name + ":(" + tp + ")");
                }
            }
            else
            {
                rentrys[ent] = enval;
            }
        }

        /// <summary>
        /// Registers this thing as a holder on every thing named by ents; names not in things are
        /// logged and skipped.
        /// </summary>
        private void setReEntrys(SortedDictionary<string, ThingInfo> things, List<Entry> ents, ReType tp)
        {
            if (ents != null)
            {
                for (int e = 0; e < ents.Count; e++)
                {
                    if (ents[e].things != null)
                    {
                        for (int t = 0; t < ents[e].things.Count; t++)
                        {
                            if (things.ContainsKey(ents[e].things[t]))
                            {
                                things[ents[e].things[t]].AddReEntry(this, ents[e], tp);
                            }
                            else
                            {
                                Log("Not Found ReEntry : " + ents[e].things[t]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run after all ThingInfo objects exist, since it writes into the things it names.
        /// </summary>
        public void SetReEntrys(SortedDictionary<string, ThingInfo> things)
        {
            setReEntrys(things, entrys, ReType.Entrys);
            setReEntrys(things, locks, ReType.Locks);
            setReEntrys(things, parts, ReType.Parts);
        }

        public bool IsLockable()
        {
            // Lockable means a lock can be added to it (Locks) or it is a lock itself (Unlocks);
            // an empty list counts as absent.
            return (locks != null && locks.Count > 0) || (unlocks != null && unlocks.Count > 0);
        }

        /// <summary>
        /// Returns null when the member is missing, so callers can tell no list from an empty one;
        /// items that are not dictionaries are skipped.
        /// </summary>
        private List<Entry> ReadEntryList(Dictionary<string, object> json, string memname)
        {
            List<object> entlist = Lannedex.Util.JsonPath.getList(json, memname, null);
            if (entlist != null)
            {
                List<Entry> list = new List<Entry>();
                for (int i = 0; i < entlist.Count; i++)
                {
                    Dictionary<string, object> entry = entlist[i] as Dictionary<string, object>;
                    if (entry != null)
                    {
                        Entry et = new Entry();

                        // Things is expanded through thingSets; a single Thing is taken as written
                        // without expansion. An entry with neither leaves things null.
                        if (entry.ContainsKey("Things"))
                        {
                            et.things = ReadThingList(entry, "Things");
                        }
                        else if (entry.ContainsKey("Thing"))
                        {
                            et.things = new List<string>();
                            et.things.Add(entry["Thing"].ToString());
                        }

                        et.raw = entry;
                        et.pos = ReadVector3(entry, "Pos");
                        et.rot = ReadVector3(entry, "Rot");
                        et.scl = ReadVector3(entry, "Scl");
                        et.pad = ReadVector2(entry, "Pad");

                        if (entry.ContainsKey("Name"))
                        {
                            et.name = entry["Name"].ToString();
                        }

                        et.under = Lannedex.Util.JsonPath.getBool(entry, "Under", false);
                        et.outside = Lannedex.Util.JsonPath.getBool(entry, "Outside", false);
                        et.requiredPrimary = Lannedex.Util.JsonPath.getBool(entry, "RequiredPrimary", false);
                        et.group = Lannedex.Util.JsonPath.getInt(entry, "Group", 0);

                        et.size = ReadVector3(entry, "Size");
                        et.step = ReadVector3(entry, "Step");

                        list.Add(et);
                    }
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Each item that names a thing set is replaced by the set's members, one level deep; other
        /// items are kept as strings. Example: with set S = [A, B], [S, C] becomes [A, B, C].
        /// Returns null when the member is missing or not a list.
        /// </summary>
        private List<string> ReadThingList(Dictionary<string, object> json, string memname)
        {
            if (json.ContainsKey(memname))
            {
                List<object> ents = json[memname] as List<object>;
                if (ents != null)
                {
                    List<string> thingstrlist = new List<string>();
                    for (int i = 0; i < ents.Count; i++)
                    {
                        if (Generater2.thingSets.ContainsKey(ents[i].ToString()))
                        {
                            List<object> set = Generater2.thingSets[ents[i].ToString()];
                            for (int j = 0; j < set.Count; j++)
                            {
                                thingstrlist.Add(set[j].ToString());
                            }
                        }
                        else
                        {
                            thingstrlist.Add(ents[i].ToString());
                        }
                    }

                    return thingstrlist;
                }
            }
            return null;
        }

        public static float ReadNumber(Dictionary<string, object> json, string memname)
        {
            // Missing members read as 0 here and as zero vectors in the two readers below.
            return Lannedex.Util.JsonPath.getFloat(json, memname, 0f);
        }
        public static Vector2 ReadVector2(Dictionary<string, object> json, string memname)
        {
            return Lannedex.Util.JsonPath.getVector2(json, memname, Vector2.zero);
        }
        public static Vector3 ReadVector3(Dictionary<string, object> json, string memname)
        {
            return Lannedex.Util.JsonPath.getVector3(json, memname, Vector3.zero);
        }
    }



    /// <summary>
    /// One open place inside a created object where things can be inserted. With size and step set
    /// it is a grid of cells that takes several things until full; otherwise it takes one thing.
    /// Each slot registers itself in ctx.EntryStack under its owner object and removes itself when
    /// used up.
    /// </summary>
    class EntrySlot
    {
        /// <summary>
        /// Cell counts along x, y and z.
        /// </summary>
        private int xn, yn, zn;

        /// <summary>
        /// Free cells as linear indices x + y*xn + z*xn*yn; null for a slot without a grid.
        /// </summary>
        private List<int> spaces = null;

        private Context ctx;

        public Dictionary<string, object> raw;
        public ThingInfo info;
        public ThingInfo.Entry entry;
        public EntrySlot(Context ctx_, Dictionary<string, object> jsonobj_, ThingInfo info_, ThingInfo.Entry entry_, float paddingLeft, float paddingRight)
        {
            ctx = ctx_;
            raw = jsonobj_;
            info = info_;
            entry = entry_;
            // A grid needs both size and step non-zero. Example: size (1, 0.5, 0.5) with step
            // (0.25, 0.5, 0.5) gives xn 4, yn 1, zn 1; a left padding of 0.25 drops column 0,
            // leaving cells 1 to 3.
            if (entry.size.magnitude > 0 && entry.step.magnitude > 0)
            {
                xn = Mathf.RoundToInt(entry.size.x / entry.step.x);
                yn = Mathf.RoundToInt(entry.size.y / entry.step.y);
                zn = Mathf.RoundToInt(entry.size.z / entry.step.z);
                int padLeft = Mathf.RoundToInt(paddingLeft / entry.step.x);
                int padRight = Mathf.RoundToInt(paddingRight / entry.step.x);
                spaces = new List<int>();
                for (int z = 0; z < zn; z++)
                {
                    for (int y = 0; y < yn; y++)
                    {
                        for (int x = padLeft; x < xn - padRight; x++)
                        {
                            spaces.Add(x + y * xn + z * xn * yn);
                        }
                    }
                }
            }

            // Slots are grouped by owner; the owner's list is created with its first slot.
            if(!ctx.EntryStack.ContainsKey(raw))
            {
                ctx.EntryStack[raw] = new List<EntrySlot>();
            }

            ctx.EntryStack[raw].Add(this);
        }

        public bool IsSupported(string name)
        {
            // Exact name match against the entry's list.
            return entry.things.Contains(name);
        }

        /// <summary>
        /// maxval is the largest start index that still fits. Modes: 1 pins to 0, 2 keeps off both
        /// ends, 3 keeps below maxval, 4 pins to maxval, 5 snaps inner values to the nearer end
        /// (maxval 6: 3 goes to 0, 4 goes to 6), 6 keeps off 0; other digits leave val unchanged.
        /// The result is not checked here; InsertEntry checks fit and free cells afterwards.
        /// </summary>
        private int limitPos(int flag, int val, int maxval)
        {
            switch (flag)
            {
                case 1://min固定
                    return 0;
                case 2://min排除
                    if (val == 0) val++;
                    if (val >= maxval) val--;
                    return val;
                case 3://max排除
                    return val >= maxval ? maxval - 1 : val;
                case 4://max固定
                    return maxval;
                case 5://端
                    if (0 < val && val < maxval)
                    {
                        val = val <= maxval / 2 ? 0 : maxval;
                    }
                    return val;
                case 6://min排除
                    if (val == 0) val++;
                    return val;
                default:
                    return val;
            }
        }

        private void RemoveEntryList()
        {
            // Drops this slot from its owner's list, and the owner's key once no slots are left,
            // so FindEntrySlot stops offering it.
            List<EntrySlot> e = ctx.EntryStack[raw];
            e.Remove(this);
            if (e.Count <= 0)
            {
                ctx.EntryStack.Remove(raw);
            }
        }

        /// <summary>
        /// Places one entryName thing in this slot. On a grid, up to spaces.Count random cells are
        /// drawn (the same cell can come up twice), each moved by the thing's limitFlag, and the
        /// first start whose whole footprint is free is used. A slot without a grid takes the thing
        /// if the entry has no size or the thing fits on every axis. A created object is appended
        /// to the owner's Entrys; null means nothing was placed.
        /// </summary>
        public Dictionary<string, object> InsertEntry(string entryName)
        {
            Dictionary<string, object> resobj = null;

            // This local info is the thing being inserted; this.info is the owner.
            ThingInfo info = things[entryName];

            if (spaces != null)
            {
                if (spaces.Count > 0)
                {
                    // Footprint in cells, rounded up: a thing 0.3 wide on 0.25 steps takes 2
                    // cells.
                    int en = (int)Mathf.Ceil(info.size.x / entry.step.x);
                    int em = (int)Mathf.Ceil(info.size.y / entry.step.y);
                    int ek = (int)Mathf.Ceil(info.size.z / entry.step.z);

                    for (int i = 0; i < spaces.Count; i++)
                    {
                        int spaceIndex = ctx.random.Range(0, spaces.Count);
                        int pos = spaces[spaceIndex];

                        // Decodes the linear index: with xn 4 and yn 2, pos 13 gives x 1, y 1, z
                        // 1.
                        int x = pos % xn;
                        int y = pos / xn % yn;
                        int z = pos / (xn * yn);

                        // Each digit of limitFlag drives one axis; the default 711 leaves x to the
                        // default case and pins y and z to 0.
                        if (info.limitFlag != 0 && info.limitFlag != 777)
                        {
                            //配置ブロック数限定
                            x = limitPos(info.limitFlag / 100 % 10, x, xn - en);
                            y = limitPos(info.limitFlag / 10 % 10, y, yn - em);
                            z = limitPos(info.limitFlag % 10, z, zn - ek);
                        }

                        //配置できるサイズ
                        if (x + en <= xn && y + em <= yn && y + em <= yn)
                        {
                            //配置するThingが入っている配置可能リスト
                            bool ok = true;
                            for (int ez = 0; ok && ez < ek; ez++)
                            {
                                for (int ey = 0; ok && ey < em; ey++)
                                {
                                    for (int ex = 0; ok && ex < en; ex++)
                                    {
                                        int address = x + ex + (y + ey) * xn + (z + ez) * (xn * yn);
                                        if (!spaces.Contains(address))
                                        {
                                            ok = false;
                                        }
                                    }
                                }
                            }

                            if (ok)
                            {
                                resobj = ctx.MakeThing(entryName, entry, raw);

                                //生成Thingをオフセットする
                                Vector3 pos1 = Lannedex.Util.JsonPath.getVector3(resobj, "Pos", Vector3.zero);
                                pos1 -= new Vector3(entry.size.x / 2, 0, 0);
                                pos1 += new Vector3((x + en * 0.5f) * entry.step.x, y * entry.step.y, z * entry.step.z);

                                if (pos1.magnitude != 0)
                                {
                                    resobj["Pos"] = new List<object>(new object[] { pos1.x, pos1.y, pos1.z });
                                }

                                // Marks the footprint as taken, so a later insert cannot overlap
                                // it.
                                for (int ez = 0; ez < ek; ez++)
                                {
                                    for (int ey = 0; ey < em; ey++)
                                    {
                                        for (int ex = 0; ex < en; ex++)
                                        {
                                            int address = x + ex + (y + ey) * xn + (z + ez) * (xn * yn);
                                            spaces.Remove(address);
                                        }
                                    }
                                }

                                // A full grid leaves EntryStack.
                                if(spaces.Count == 0)
                                {
                                    RemoveEntryList();
                                }

                                break;
                            }
                        }
                    }

                }
                else
                {
                    LogError("fatal error " + entryName + ":" + this.info.raw["Thing"].ToString());
                }
            }
            else if (entry.size.magnitude == 0 || (info.size.x <= entry.size.x && info.size.y <= entry.size.y && info.size.z <= entry.size.z))
            {
                // A slot without a grid holds one thing and is removed right after use.
                resobj = ctx.MakeThing(entryName, entry, raw);
                RemoveEntryList();
            }

            // Recording the child in the owner's Entrys is what puts it in the output tree and
            // what GetRootThings and RemoveUnnecessaryThings look for.
            if (resobj != null)
            {
                //生成したThingをEntryListに追加する

                List<object> entlist = null;
                if (raw.ContainsKey("Entrys"))
                {
                    entlist = raw["Entrys"] as List<object>;
                }
                else
                {
                    entlist = new List<object>();
                    raw["Entrys"] = entlist;
                }
                entlist.Add(resobj);
            }
            return resobj;
        }
    }

    /// <summary>
    /// State of one generation attempt; all random draws after construction go through random,
    /// seeded once from seed.
    /// </summary>
    class Context
    {
        /// <summary>
        /// Child-to-parent links for every created object; the room maps to null, which ends upward
        /// walks.
        /// </summary>
        public Dictionary<Dictionary<string, object>, Dictionary<string, object>>  RoomStack = new Dictionary<Dictionary<string, object>, Dictionary<string, object>>();
        /// <summary>
        /// Open slots grouped by the object that owns them; only slots listed here can receive
        /// things.
        /// </summary>
        public Dictionary<Dictionary<string, object>, List<EntrySlot>>             EntryStack = new Dictionary<Dictionary<string, object>, List<EntrySlot>>();
        /// <summary>
        /// Each object's Parts list, searched when a thing is taken from a holder's parts instead
        /// of being inserted.
        /// </summary>
        public Dictionary<Dictionary<string, object>, List<object>>                PartsStack = new Dictionary<Dictionary<string, object>, List<object>>();

        /// <summary>
        /// Holders built for a placement that then failed; RemoveUnnecessaryThings drops those that
        /// end up holding nothing with a uid.
        /// </summary>
        public List<Dictionary<string, object>> DirtyList = new List<Dictionary<string, object>>();

        /// <summary>
        /// Lock thing name to a usage score, recomputed by countUsedLock after each key set;
        /// choiceLocks prefers the lowest.
        /// </summary>
        public Dictionary<string, int> UsedLock = new Dictionary<string, int>();
        /// <summary>
        /// Per key type, a running index into the lock color list; the first use starts at a random
        /// value.
        /// </summary>
        public Dictionary<string, int> UsedColor = new Dictionary<string, int>();
        /// <summary>
        /// Per key type, how many locks have used it.
        /// </summary>
        public Dictionary<string, int> UsedKey = new Dictionary<string, int>();

        /// <summary>
        /// Indexed by uid: the room and the goal hold names, keys hold Thing:UnlockCode followed by
        /// String, locks a dictionary of code and key uids.
        /// </summary>
        public List<object> Uids = new List<object>();

        /// <summary>
        /// Per color type, how many things have taken a color, for round-robin picking.
        /// </summary>
        public Dictionary<string, int> ColorCount = new Dictionary<string, int>();

        /// <summary>
        /// Remaining allowed count per thing name, filled on the first MakeThing of a thing that
        /// has MaxCount.
        /// </summary>
        public Dictionary<string, int> ThingsMaxCount = new Dictionary<string, int>();

        public List<string> CodeSet;
        /// <summary>
        /// Characters cut from code sets by their max member, concatenated; null when none are cut.
        /// </summary>
        public string DummyPictCode = null;
        public Dictionary<string, object> ColorSet;
        /// <summary>
        /// Counter behind the variable letters handed to MakeMath.
        /// </summary>
        public int VariableCharCount;
        public int uidCount;
        /// <summary>
        /// iidCount numbers every created object; uidCount only advances for objects passed to
        /// SetUid.
        /// </summary>
        public int iidCount;
        public IRandomizer random;
        public int seed;
        public float normalizeLevel;

        public Context(int seed_, float nlevel)
        {
            // The randomizer must exist before the code sets are shuffled, since ArrayShuffle
            // draws from random.
            seed = seed_;

            if(seed < 0)
            {
                // A negative seed is replaced by one from Unity's global random, scaled to 65535;
                // the value is kept in seed so the room can record it.
                seed = (int)(UnityEngine.Random.value * 65535);
            }

            Log("Level:" + nlevel);
            Log("RandomSeed:" + seed);
            random = new RandomizerXorshift(seed);
            ColorSet = colorSets[random.Range(0, colorSets.Count)] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> pr in ColorSet)
            {
                ColorCount[pr.Key] = 0;
            }
            VariableCharCount = 0;
            uidCount = 0;
            iidCount = 0;

            //Codeセットを決める
            CodeSet = new List<string>();

            // One processed string per codeSets element, at the same index. Example: a code of ten
            // characters with max 8 keeps its first 8, after the optional shuffle, and adds the
            // last 2 to DummyPictCode.
            for (int i = 0; i < codeSets.Count; i++)
            {
                string codestr = Lannedex.Util.JsonPath.getString(codeSets[i], "code", string.Empty);
                if (Lannedex.Util.JsonPath.getBool(codeSets[i], "shuffle", false))
                {
                    codestr = new string(ArrayShuffle(codestr.ToCharArray()));
                }
                int maxLength = Lannedex.Util.JsonPath.getInt(codeSets[i], "max", codestr.Length);
                if (maxLength < codestr.Length)
                {
                    DummyPictCode += codestr.Substring(maxLength);
                    codestr = codestr.Substring(0, maxLength);
                }

                CodeSet.Add(codestr);
            }


            // Every lock thing starts with score 0, in name order.
            foreach (KeyValuePair<string, ThingInfo> p in things)
            {
                if (p.Value.unlocks != null)
                {
                    UsedLock[p.Key] = 0;
                }
            }

            // A negative level is replaced by 0.25 plus half of random.Value().
            if(nlevel >= 0)
            {
                normalizeLevel = nlevel;
            }
            else
            {
                normalizeLevel = (float)random.Value()*0.5f+0.25f;
            }
        }

        /// <summary>
        /// Gives dic the next uid and appends a matching empty Uids slot, so Uids[uid] addresses
        /// this object's entry.
        /// </summary>
        public int SetUid(Dictionary<string, object> dic)
        {
            int uid = uidCount++;
            dic["Uid"] = uid;
            Uids.Add(null);
            return uid;
        }

        /// <summary>
        /// Collects every open slot that accepts thingname. For a primary key the slot's owner must
        /// be lockable itself, or recursiveLockable with a lockable ancestor, so that MakeLock can
        /// later find a holder to lock.
        /// </summary>
        public List<EntrySlot> FindEntrySlot(string thingname, bool isPrimaryKey)
        {
            List<EntrySlot> res = new List<EntrySlot>();
            foreach (KeyValuePair<Dictionary<string, object>, List<EntrySlot>> pr in EntryStack)
            {
                foreach (EntrySlot sl in pr.Value)
                {
                    if (sl.IsSupported(thingname))
                    {
                        if (!isPrimaryKey || sl.info.IsLockable() || ((sl.info.recursiveLockable) && GetLockableInParent(sl.raw)!= null))
                        {
                            res.Add(sl);
                        }
                    }
                }

            }
            return res;
        }

        /// <summary>
        /// Returns true when obj or anything in its Entrys or Parts carries a Uid, meaning obj must
        /// stay; false marks a dead end.
        /// </summary>
        private bool CheckUnnecessary(Dictionary<string, object> obj)
        {
            if (obj.ContainsKey("Uid"))
            {
                return true;
            }
            if (obj.ContainsKey("Entrys"))
            {
                foreach (object p in obj["Entrys"] as List<object>)
                {
                    if (CheckUnnecessary(p as Dictionary<string, object>))
                    {
                        return true;
                    }
                }
            }
            if (obj.ContainsKey("Parts"))
            {
                foreach (object p in obj["Parts"] as List<object>)
                {
                    if (CheckUnnecessary(p as Dictionary<string, object>))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Detaches obj from its parent's Entrys and closes the slots and parts of everything below
        /// it; obj keeps its RoomStack link and its own slots.
        /// </summary>
        private void RemoveThing(Dictionary<string, object> obj)
        {
            Dictionary<string, object> parent = RoomStack[obj];
            (parent["Entrys"] as List<object>).Remove(obj);
            if (obj.ContainsKey("Entrys"))
            {
                foreach (object p in obj["Entrys"] as List<object>)
                {
                    RemoveEntryAndPartsStack(p as Dictionary<string, object>);
                }
            }
            if (obj.ContainsKey("Parts"))
            {
                foreach (object p in obj["Parts"] as List<object>)
                {
                    RemoveEntryAndPartsStack(p as Dictionary<string, object>);
                }
            }

        }


        //行き止まりObjectの削除
        public void RemoveUnnecessaryThings()
        {
            // Runs once after the chain is finished, so a holder marked dirty earlier is kept if a
            // later step placed something with a uid inside it.
            while (DirtyList.Count > 0)
            {
                Dictionary<string, object> obj = DirtyList[0];
                if (!CheckUnnecessary(obj))
                {
                    Log("Remove Unnecessary Thing : " + obj["Thing"].ToString());
                    // The link from the parent is removed, and the slots of the object and of
                    // everything under it leave EntryStack.
                    Dictionary<string, object> parent = RoomStack[obj];
                    (parent["Entrys"] as List<object>).Remove(obj);
                    RemoveEntryAndPartsStack(obj);
                    RoomStack.Remove(obj);
                }
                else
                {
                    Log("Duty But UnUnnecessary Thing : " + obj["Thing"].ToString());
                }
                DirtyList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Closes the slots and parts lists of obj and everything below it, children first; the
        /// objects stay in the tree, but nothing more can be placed in or taken from them.
        /// </summary>
        private void RemoveEntryAndPartsStack(Dictionary<string, object> obj)
        {
            if (obj.ContainsKey("Entrys"))
            {
                foreach (object p in obj["Entrys"] as List<object>)
                {
                    RemoveEntryAndPartsStack(p as Dictionary<string, object>);
                }
            }
            if (obj.ContainsKey("Parts"))
            {
                foreach (object p in obj["Parts"] as List<object>)
                {
                    RemoveEntryAndPartsStack(p as Dictionary<string, object>);
                }
            }

            if (EntryStack.ContainsKey(obj))
            {
                Log("RemoveEntry EntryStack:" + obj["Thing"].ToString());
                EntryStack.Remove(obj);
            }
            if (PartsStack.ContainsKey(obj))
            {
                Log("RemoveEntry PartsStack:" + obj["Thing"].ToString());
                PartsStack.Remove(obj);
            }

        }

        /// <summary>
        /// With a Group member, closes every part of obj's parent that has the same group, so
        /// locking one grouped part closes its group mates too; without a group only obj's subtree
        /// is closed. Parts without Group read as 0, which never matches, since Group is only
        /// written when above 0.
        /// </summary>
        private void RemoveEntryAndPartsStackWithGroup(Dictionary<string, object> obj)
        {
            if (obj.ContainsKey("Group"))
            {
                int g = Lannedex.Util.JsonPath.getInt(obj, "Group", 0);
                List<object> parts = Lannedex.Util.JsonPath.getList(RoomStack[obj], "Parts" , null);
                for(int i=0; parts != null && i<parts.Count; i++)
                {
                    if (g == Lannedex.Util.JsonPath.getInt(parts[i], "Group", 0))
                    {
                        RemoveEntryAndPartsStack(parts[i] as Dictionary<string, object>);
                    }
                }
            }
            else
            {
                RemoveEntryAndPartsStack(obj);
            }
        }

        /// <summary>
        /// Walks from the end, swapping each element with one chosen by random.Range(0, i), so the
        /// order follows the seeded draws.
        /// </summary>
        private void ListShuffle<T>(List<T> list)
        {
            if (list.Count > 0)
            {
                for (int i = list.Count - 1; i >= 1; i--)
                {
                    int j = random.Range(0, i);
                    if (j != i)
                    {
                        T temp = list[j];
                        list[j] = list[i];
                        list[i] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// The same walk as ListShuffle, done in place on the array, which is also returned.
        /// </summary>
        private T[] ArrayShuffle<T>(T[] list)
        {
            if (list.Length > 0)
            {
                for (int i = list.Length - 1; i >= 1; i--)
                {
                    int j = random.Range(0, i);
                    if (j != i)
                    {
                        T temp = list[j];
                        list[j] = list[i];
                        list[i] = temp;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Tries only the slots owned by entryOwnObject, the holder just built for this thing;
        /// fails when it has no open slot or the thing has reached its MaxCount.
        /// </summary>
        private Dictionary<string, object> MakeEntryFromEntrySlotWithObject(string thingname, bool isPrimaryKey, Dictionary<string, object> entryOwnObject)
        {
            List<EntrySlot> s;
            if (EntryStack.TryGetValue(entryOwnObject, out s) && s != null && s.Count > 0 && IsThingCountReady(thingname))
            {
                return makeEntryFromEntryList(thingname, isPrimaryKey, s);
            }

            // The checks are repeated only to choose the log message.
            if (!EntryStack.TryGetValue(entryOwnObject, out s))
            {
                Log("MakeEntryFromEntrySlotWithObject 失敗 : EntryStack.TryGetValue Failed : " + thingname + ":" + entryOwnObject["Iid"].ToString());
            }
            else if (!IsThingCountReady(thingname))
            {
                Log("MakeEntryFromEntrySlotWithObject 失敗 : MaxCount : " + thingname + ":" + entryOwnObject["Iid"].ToString());
            }
            else
            {
                Log("MakeEntryFromEntrySlotWithObject 失敗 : FindEntrySlot Empty : " + thingname + ":" + entryOwnObject["Iid"].ToString());
            }
            return null;
        }


        /// <summary>
        /// Tries every open slot in the room that accepts the thing, with the primary-key holder
        /// rule and MaxCount applied.
        /// </summary>
        private Dictionary<string, object> MakeEntryFromEntrySlot(string thingname, bool isPrimaryKey)
        {
            List<EntrySlot> s = FindEntrySlot(thingname, isPrimaryKey);
            
            if (s != null && s.Count > 0 && IsThingCountReady(thingname))
            {
                return makeEntryFromEntryList(thingname, isPrimaryKey, s);
            }

            if (s == null || s.Count == 0)
            {
                Log("MakeEntryFromEntrySlot 失敗 : FindEntrySlot Empty : " + thingname);
            }else
            {
                Log("MakeEntryFromEntrySlot 失敗 : MaxCount: " + thingname);
            }
            return null;
        }

        /// <summary>
        /// Starts at a random slot and goes round the list once, returning the first successful
        /// insert. Example: 3 slots and p 2 try slots 2, 0 and 1.
        /// </summary>
        private Dictionary<string, object> makeEntryFromEntryList(string thingname, bool isPrimaryKey, List<EntrySlot> le)
        {
            int p = random.Range(0, le.Count);
            for (int j = 0; j < le.Count; j++)
            {
                EntrySlot sl = le[(j + p) % le.Count];
                if (sl.IsSupported(thingname))
                {
                    Dictionary<string, object> e = sl.InsertEntry(thingname);
                    if (e != null)
                    {
                        Log(thingname + " を " + sl.info.name + " の Entry として生成成功 " + (isPrimaryKey ? "[PrimaryKye]" : string.Empty));
                        return e;
                    }
                    else
                    {
                        Log(thingname + " を " + sl.info.name + " の Entry として生成失敗...");
                    }
                }
            }
            Log("全 " + le.Count + " 候補生成失敗");
            return null;
        }

        private List<object> FindPartsStack(string thingname, Dictionary<string, object> obj)
        {
            // Parts of obj whose Thing equals thingname; empty when obj has no open parts list.
            List<object> res = new List<object>();

            if (PartsStack.ContainsKey(obj))
            {
                foreach (object p in PartsStack[obj])
                {
                    if (Lannedex.Util.JsonPath.getString(p, "Thing", string.Empty) == thingname)
                    {
                        res.Add(p);
                    }
                }
            }

            return res;
        }

        //各桁で同じ数値は、選ばない。ゼロ開始も除外する
        private string MakeRandomCode(int digits, int codeMax, bool acceptContinuity)
        {
            int res = 0;
            string resstr = string.Empty;

            int prev = 0;
            // Digits are concatenated as text, and callers parse each character back as an index
            // into a code string. Example: codeMax 6 with draws 0, 3, 3 gives 1, 3, 4, since the
            // first 0 is raised and the repeated 3 moves up by one.
            for (int i = 0; i < digits; i++)
            {
                int p = random.Range(0, codeMax - 1);
                if (i == 0 && p == 0) p++;
                if (!acceptContinuity && i > 0 && prev == p)
                {
                    p = (p + 1) % codeMax;
                }
                prev = p;
                res = res * 10 + p;
                resstr += p;

            }
            return resstr;
        }



        /// <summary>
        /// Returns a random ordering of the first codeMax entries of colors, each used once, so
        /// each code digit maps to a distinct color.
        /// </summary>
        private string[] MakeRandomColorSlot(int codeMax)
        {
            List<int> p = new List<int>();
            for (int i = 0; i < codeMax; i++)
            {
                p.Add(i);
            }

            string[] res = new string[codeMax];

            for (int i = 0; i < codeMax; i++)
            {
                int j = random.Range(0, p.Count);

                res[i] = colors[p[j]].ToString();

                p.RemoveAt(j);
            }

            return res;
        }

        private string MakeRandomSlider(int digits)
        {
            // Shuffles two copies of 1 to 4 and takes the first digits characters, so each digit
            // is 1 to 4 and appears at most twice; digits must be at most 8.
            char[] cs = ArrayShuffle(new char[]{'1','2','3','4','1','2','3','4' });
            string resstr = string.Empty;
            for (int i = 0; i < digits; i++)
            {
                resstr += cs[i];
            }

            return resstr;
        }


        /// <summary>
        /// Places a key thing. For a primary key its nearest lockable holder, with its group, is
        /// closed at once, so nothing else is placed in the holder that the next MakeLock will find
        /// from this key.
        /// </summary>
        private Dictionary<string, object> MakeKeyThing(string thing, bool isPrimaryKey, int level)
        {
            Dictionary<string, object> res = MakeReverseEntry(thing, isPrimaryKey, 0);
            if (res != null && isPrimaryKey)
            {
                Dictionary<string, object> lkbl = GetLockableInParent(res);
                if (lkbl != null)
                {
                    Log("RemoveEntryAndPartsStackWithGroup:" + lkbl["Thing"].ToString());
                    RemoveEntryAndPartsStackWithGroup(lkbl);
                }
                else
                {
                    LogError("*** MakeKeyThing : GetLockableInParent失敗:" + thing + " :" + DumpParent(res));
                }
            }

            return res;
        }

        /// <summary>
        /// Picks among the key types used least so far, ties broken at random. Example: unlocks [A,
        /// B, C] with A used twice and B, C unused gives a choice between B and C.
        /// </summary>
        private string getMinUsedKey(List<string> unlocks)
        {
            int min = 999;

            List<string> strlist = new List<string>();
            foreach (string lockkey in unlocks)
            {
                int count = UsedKey.ContainsKey(lockkey)?UsedKey[lockkey]:0;

                if (count < min)
                {
                    min = count;
                    strlist.Clear();
                }

                if (count == min)
                {
                    strlist.Add(lockkey);
                }
            }

            return strlist[random.Range(0, strlist.Count)];
        }



        //lockobj=ターゲットのLockObject
        //targetはLockの中に最低一つは入っている。
        //残りは同じLockの中に入っているか別のLockの中いずれかに入っている
        public List<object> MakeKeyList(Dictionary<string, object> lockobj, bool isPrimaryKey, int level)
        {
            // Chooses a key type for the lock, writes CodeType and UnlockCode onto lockobj and
            // places the keys; the first key in the list is the one placed with isPrimaryKey.
            // lockobj must already carry a uid, as MakeLock's result does, since its Uids slot is
            // filled at the end. A failed Number sub-key returns null; failures in other branches
            // can leave the list empty.
            List<object> keys = new List<object>();

            if (lockobj != null)
            {
                Dictionary<string, object> obj = null;

                ThingInfo info = Generater2.things[lockobj["Thing"].ToString()];

                string minkey = getMinUsedKey(info.unlocks);

                // The key type is chosen by name prefix; IndexOf == 0 means the name starts with
                // that word.
                if (minkey.IndexOf("Number") == 0)
                {
                    int mylen = Lannedex.Util.JsonPath.getInt(info.raw, "SlotNum", 0);

                    // MakeMath gets the slot count, the normalized level and a name generator;
                    // element 0 of its result becomes the lock's code and each later element the
                    // text of one String key. The generator hands out A to Z in turn, so the 27th
                    // call gives A again.
                    string[] keystr = GeneraterMath.MakeMath(random, mylen, normalizeLevel, delegate()
                    {
                        return ((char)('A' + (VariableCharCount++) % ('Z' - 'A' + 1))).ToString();
                    });

                    obj = MakeKeyThing("String", isPrimaryKey, level);
                    if (obj != null)
                    {
                        obj["String"] = keystr[1];
                        keys.Add(obj);

                        // Extra strings are not primary; only the first needs a lockable holder
                        // for the next step.
                        for (int i = 2; i < keystr.Length; i++)
                        {
                            Dictionary<string, object> obj2 = MakeKeyThing("String", false, level);
                            if (obj2 != null)
                            {
                                obj2["String"] = keystr[i];
                                keys.Add(obj2);
                            }
                            else
                            {
                                LogError("*** SubKey生成失敗:" + minkey);
                                return null;
                            }
                        }

                        lockobj["CodeType"] = minkey;
                        lockobj["UnlockCode"] = keystr[0];
                    }

                }
                else if (minkey.IndexOf("Code") == 0)
                {
                    // Code type: digits index characters of a randomly chosen code set. Example:
                    // code set ABCDEF and digits 305 give the text DAF, written on the key and as
                    // the lock's UnlockCode.
                    int digits = Lannedex.Util.JsonPath.getInt(info.raw, "SlotNum", 0);

                    int setno = random.Range(0, codeSets.Count);
                    string codestr = CodeSet[setno];
                    string unlockcodestr = MakeRandomCode(digits, codestr.Length, false); // digits, acceptContinuity
                    string fontstr = Lannedex.Util.JsonPath.getString(codeSets[setno], "font", string.Empty);

                    // Code sets with font Pict get a Picture key, others a String key; the font is
                    // copied to both lock and key.
                    if(fontstr == "Pict")
                    {
                        obj = MakeKeyThing("Picture", isPrimaryKey, level);
                    }
                    else
                    {
                        obj = MakeKeyThing("String", isPrimaryKey, level);
                    }

                    if (obj != null)
                    {

                        string strcode = string.Empty;
                        for (int i = 0; i < unlockcodestr.Length; i++)
                        {
                            strcode += codestr[int.Parse(unlockcodestr.Substring(i, 1))];
                        }

                        obj["String"] = strcode;

                        lockobj["CodeType"] = minkey;
                        lockobj["UnlockCode"] = strcode;
                        lockobj["CodeSet"] = codestr;
                        if (!string.IsNullOrEmpty(fontstr))
                        {
                            lockobj["Font"] = fontstr;
                            obj["Font"] = fontstr;
                        }

                        keys.Add(obj);
                    }
                    else
                    {
                        LogError("*** Key生成失敗:" + minkey);
                    }

                }
                else if (minkey.IndexOf("Slider") == 0)
                {
                    // Slider type: starting at a random hint thing, the first one whose
                    // SliderHints equals the slot count and that can be placed is used. Each of
                    // its first digits parts gets TempShape with * replaced by its digit, so
                    // Shape* and 3 give Shape3. If none is placed, keys stay empty.
                    int digits = Lannedex.Util.JsonPath.getInt(info.raw, "SlotNum", 0);

                    string codestr = MakeRandomSlider(digits);

                    lockobj["CodeType"] = minkey;
                    lockobj["UnlockCode"] = codestr;

                    int q = random.Range(0, sliderHints.Count);
                    for (int i = 0; i < sliderHints.Count; i++)
                    {
                        int j = (i + q) % sliderHints.Count;
                        ThingInfo key = Generater2.things[sliderHints[j]];
                        if (key.sliderHints == digits)
                        {
                            obj = MakeKeyThing(sliderHints[j], isPrimaryKey, level);
                            if (obj != null)
                            {
                                obj["Code"] = codestr;
                                // Parts are matched to digits by index, so the hint thing needs at
                                // least digits parts.
                                List<object> slots = obj["Parts"] as List<object>;
                                for (int k = 0; k < digits; k++)
                                {
                                    int code = int.Parse(codestr.Substring(k, 1));
                                    Dictionary<string, object> slot = slots[k] as Dictionary<string, object>;
                                    slot["Shape"] = key.raw["TempShape"].ToString().Replace("*", code.ToString());
                                }
                                keys.Add(obj);
                                break;
                            }
                        }
                    }

                }
                else if (minkey.IndexOf("Color") == 0)
                {
                    // Color type: the code uses six symbols, mapped to six distinct colors stored
                    // on the lock as CodeColor, and each hint part is painted with its digit's
                    // color. Example: code 241 paints part 0 with CodeColor[2], part 1 with
                    // CodeColor[4] and part 2 with CodeColor[1].
                    int digits = Lannedex.Util.JsonPath.getInt(info.raw, "SlotNum", 0);

                    int codenum = 6;

                    string codestr = MakeRandomCode(digits, codenum, false);

                    lockobj["CodeType"] = minkey;
                    lockobj["UnlockCode"] = codestr;

                    string[] numstr = MakeRandomColorSlot(codenum);

                    List<object> lst = new List<object>();
                    for (int i = 0; i < codenum; i++)
                    {
                        lst.Add(numstr[i]);
                    }

                    lockobj["CodeColor"] = lst;

                    int q = random.Range(0, colorHints.Count);
                    for (int i = 0; i < colorHints.Count; i++)
                    {
                        int j = (i + q) % colorHints.Count;
                        ThingInfo key = Generater2.things[colorHints[j]];
                        if (key.colorHints == digits)
                        {
                            obj = MakeKeyThing(colorHints[j], isPrimaryKey, level);
                            if (obj != null)
                            {
                                obj["Code"] = codestr;
                                List<object> slots = obj["Parts"] as List<object>;
                                for (int k = 0; k < digits; k++)
                                {
                                    int code = int.Parse(codestr.Substring(k, 1));
                                    (slots[k] as Dictionary<string, object>)["Color"] = numstr[code];
                                }

                                keys.Add(obj);
                                break;
                            }
                        }
                    }

                }
                else if(minkey.IndexOf("Mark") == 0)
                {
                    //マークの保存

                    int digits = Lannedex.Util.JsonPath.getInt(info.raw, "SlotNum", 0);

                    // Mark type: the key type is itself a thing name, and the mark thing's Slot
                    // member is copied to the lock; SlotNum marks are made, and a failed one is
                    // logged and skipped.
                    string codestr = minkey;
                    string slotName = Lannedex.Util.JsonPath.getString(things[minkey].raw, "Slot", string.Empty);

                    lockobj["CodeType"] = minkey;
                    lockobj["UnlockCode"] = codestr + level;
                    lockobj["Slot"] = slotName;

                    for (int i = 0; i < digits; i++)
                    {
                        // Only the first mark is a primary key, where a further lock follows (isPrimaryKey).
                        // The rest are placed freely and share Name codestr+level with the lock's UnlockCode.
                        Dictionary<string, object> obj2 = MakeKeyThing(codestr, isPrimaryKey && i == 0, level);
                        if (obj2 != null)
                        {
                            obj2["Name"] = codestr + level;
                            keys.Add(obj2);
                        }
                        else
                        {
                            LogError("Mark Fatal..." + codestr);
                        }

                    }

                }
                else
                {
                    // Any other key type is an item placed as it is; its Name and the lock's
                    // UnlockCode are its Thing plus the level, so level 2 appends 2 and ties this
                    // key to this lock.
                    obj = MakeKeyThing(minkey, isPrimaryKey, level);
                    if (obj != null)
                    {
                        obj["Name"] = obj["Thing"].ToString() + level;
                        lockobj["UnlockCode"] = obj["Thing"].ToString() + level;
                        lockobj["CodeType"] = "Item";
                        keys.Add(obj);
                    }

                }

                // With keys made: each gets a uid and a Uids label, the usage and color counters
                // move once per lock on the first key, and keys without a color of their own take
                // the lock's color.
                if (keys.Count == 0)
                {
                    LogError("fatal error : " + minkey);
                }
                else
                {
                    List<object> keysUids = new List<object>();

                    string lockColor = string.Empty;

                    for (int i = 0; i < keys.Count; i++)
                    {
                        Dictionary<string, object> keyobj = keys[i] as Dictionary<string, object>;

                        SetUid(keyobj);
                        int uid = Lannedex.Util.JsonPath.getInt(keyobj, "Uid", 0);
                        keysUids.Add(uid);
                        Uids[uid] = Lannedex.Util.JsonPath.getString(keyobj, "Thing", string.Empty) + ":" + Lannedex.Util.JsonPath.getString(keyobj, "UnlockCode", string.Empty) + Lannedex.Util.JsonPath.getString(keyobj, "String", string.Empty);


                        if(i == 0)
                        {
                            //loockのColor
                            if (UsedKey.ContainsKey(minkey))
                            {
                                // UsedColor steps by one per reuse of a key type, so successive
                                // locks of that type cycle through the lock colors. Example: 4
                                // lock colors and UsedColor 7 give color index 3.
                                UsedKey[minkey] ++;
                                UsedColor[minkey] ++;
                            }
                            else
                            {
                                UsedKey[minkey] = 1;
                                UsedColor[minkey] = random.Range(0, 10);
                            }

                            List<object> lockColors = ColorSet["Locks"] as List<object>;
                            if (lockColors != null && lockColors.Count > 0)
                            {
                                lockColor = lockColors[UsedColor[minkey] % lockColors.Count].ToString();
                            }
                            lockobj["Color"] = lockColor;

                            // The key counts have changed, so every lock thing's score is
                            // recomputed.
                            List<string> keyz = new List<string>(UsedLock.Keys);

                            foreach (string mem in keyz)
                            {
                                UsedLock[mem] = countUsedLock(mem);
                            }
                        }

                        if (!keyobj.ContainsKey("Color"))
                        {
                            keyobj["Color"] = lockColor;
                        }
                    }

                    // The lock's Uids slot lists its code and the uids of its keys.
                    Uids[Lannedex.Util.JsonPath.getInt(lockobj, "Uid", 0)] = new Dictionary<string, object> { { "code", Lannedex.Util.JsonPath.getString(lockobj, "Thing", string.Empty) + ":" + Lannedex.Util.JsonPath.getString(lockobj, "UnlockCode", string.Empty) + Lannedex.Util.JsonPath.getString(lockobj, "String", string.Empty) }, { "keys", keysUids } };

                }
            }

            return keys;
        }

        /// <summary>
        /// A lock thing's score is the smallest UsedKey count among the key types it accepts.
        /// Example: unlocks A used twice and B unused give 0.
        /// </summary>
        private int countUsedLock(string lockname)
        {
            int mincnt = 999;
            foreach(string keyname in things[lockname].unlocks)
            {
                int count = UsedKey.ContainsKey(keyname) ? UsedKey[keyname] : 0;

                if (count < mincnt)
                {
                    mincnt = count;
                }
            }

            return mincnt;
        }

        /// <summary>
        /// Chooses a lock thing from all candidates in the holder's Locks entries, preferring
        /// unused ones: any used score gets 100 added, then the lowest wins with ties at random.
        /// Example: scores 0, 2 and 1 become 0, 102 and 101, so the first is picked. Every
        /// candidate needs a UsedLock entry, which only things with Unlocks get. lockid receives
        /// the entry index.
        /// </summary>
        string choiceLocks(List<ThingInfo.Entry> locks, out int lockid)
        {
            List<KeyValuePair<int, int>> selected = new List<KeyValuePair<int, int>>();
            int minval = 99900;

            for (int j = 0; j < locks.Count; j++)
            {
                for (int k = 0; k < locks[j].things.Count; k++)
                {
                    string keystr = locks[j].things[k];
                    int count = UsedLock[keystr];

                    if (count > 0)
                    {
                        count += 100;
                    }

                    if (count < minval)
                    {
                        selected.Clear();
                        minval = count;
                    }

                    if (count == minval)
                    {
                        selected.Add(new KeyValuePair<int, int>(j, k));
                    }
                }
            }

            KeyValuePair<int, int> pr = selected[random.Range(0, selected.Count)];

            lockid = pr.Key;

            return locks[lockid].things[pr.Value];
        }

        /// <summary>
        /// Climbs to the nearest object, targetobject included, that is listed in its parent's
        /// Entrys, passing over parts and locks; returns null if the room is reached first.
        /// </summary>
        private Dictionary<string, object> GetRootThings(Dictionary<string, object> targetobject)
        {
            Dictionary<string, object> parentobject = RoomStack[targetobject];
            if (parentobject != null && parentobject.ContainsKey("Entrys"))
            {
                List<object> entrys = parentobject["Entrys"] as List<object>;
                foreach (object p in entrys)
                {
                    if (targetobject == p as Dictionary<string, object>)
                    {
                        return targetobject;
                    }
                }
            }

            return parentobject != null ? GetRootThings(parentobject) : null;
        }

        /// <summary>
        /// Walks up from targetobject, itself included, to the first object whose thing is
        /// lockable; stops at the room, whose parent is null, or after about 100 steps. An object
        /// on the way that already has Locks is only logged.
        /// </summary>
        private Dictionary<string, object> GetLockableInParent(Dictionary<string, object> targetobject)
        {
            Dictionary<string, object> parentobject = targetobject;

            int c = 0;
            while (parentobject != null)
            {
                if (parentobject.ContainsKey("Locks"))
                {
                    LogError("ロック済のEntryが候補になっている！！！" + parentobject["Thing"].ToString() + ":" + Lannedex.Util.JsonPath.objectToJson(targetobject) + ":"+DumpParent(targetobject));
                }


                ThingInfo info = Generater2.things[parentobject["Thing"].ToString()];
                if (info.IsLockable())
                {
                    return parentobject;
                }

                parentobject = RoomStack[parentobject];

                if (c++ > 100)
                {
                    LogError("Error : SafeCount Over!!:" + parentobject["Thing"].ToString());
                    return null;
                }
            }

            return null;

        }

        public string DumpParent(Dictionary<string, object> targetobject)
        {
            // Lists thing names from targetobject up to the room, each followed by >, for log
            // messages.
            string dump = string.Empty;

            Dictionary<string, object> pr = targetobject;

            while (pr != null)
            {
                dump += pr["Thing"].ToString() + ">";
                pr = RoomStack[pr];
            }
            return dump;
        }

        //ターゲットとロックオブジェを接続する
        public Dictionary<string, object> MakeLock(Dictionary<string, object> targetobject)
        {

            // If the lockable holder is a lock thing itself, it only gets a uid and is returned.
            // Otherwise a lock thing from choiceLocks is made as its child, stored as its only
            // Locks entry, and the holder and its group mates are closed to further placement; the
            // new lock gets a uid. Returns null, with a log, when no holder is found or the lock
            // cannot be made.
            Dictionary<string, object> parentobject = GetLockableInParent(targetobject);

            if (parentobject != null)
            {
                ThingInfo myinfo = Generater2.things[parentobject["Thing"].ToString()];

                if (myinfo.unlocks != null)
                {
                    SetUid(parentobject);
                    return parentobject;
                }
                else if(myinfo.locks != null)
                {
                    int selpos;
                    string keystr = choiceLocks(myinfo.locks, out selpos);

                    Dictionary<string, object> obj = MakeThing(keystr, myinfo.locks[selpos], parentobject);
                    if(obj != null)
                    {
                        Log(targetobject["Thing"].ToString() + "を入れるロック生成：" + keystr);
                        List<object> locklist = new List<object>();
                        parentobject["Locks"] = locklist;
                        locklist.Add(obj);

                        RemoveEntryAndPartsStackWithGroup(parentobject);

                        SetUid(obj);
                        return obj;
                    }
                }
            }

            LogError("*** ロック生成失敗!:Lockable=" + Lannedex.Util.JsonPath.objectToJson(parentobject) + "  target=" + Lannedex.Util.JsonPath.objectToJson(targetobject) + "  paretn=" + DumpParent(targetobject));
            return null;
            }

        /// <summary>
        /// Places thingname somewhere in the room, building holders when needed, and returns the
        /// placed object. Unless forced, an existing open slot is tried first. Otherwise it takes,
        /// in random order, things that can hold it (from rentrys), builds one by a recursive call,
        /// and takes the thing from that holder's slots or parts. Recursion stops past depth 10.
        /// </summary>
        public Dictionary<string, object> MakeReverseEntry(string thingname, bool isPrimaryKey, int depth)
        {
            if(depth>10)
            {
                LogError("再帰が深すぎる！ MakeReverseEntry:" + thingname + " depth:" + depth);
                return null;
            }

            if (things.ContainsKey(thingname))
            {
                ThingInfo info = things[thingname];
                
                // A primary key is forced to get a new holder when nothing lists it or, at depth
                // 0, when random.Range(0, 1) returns 0.
                bool force = isPrimaryKey && (info.rentrys==null || (depth == 0 && 0 == random.Range(0, 1)));

                if (!force)
                {
                    Dictionary<string, object> res = MakeEntryFromEntrySlot(thingname, isPrimaryKey);
                    if (res != null)
                    {
                        return res;
                    }
                }

                if(info.rentrys == null)
                {
                    Log("MakeReverseEntry Stop : rentrys == null : " + thingname);
                    return null;
                }

                List<ThingInfo> thingKeys = new List<ThingInfo>();
                foreach (KeyValuePair<ThingInfo, ThingInfo.Entry> pr in info.rentrys)
                {
                    // A primary key needs a holder that can be locked later: not through an
                    // Outside entry, and lockable or recursiveLockable. Anything else takes any
                    // holder except entries reserved for primary keys.
                    if (isPrimaryKey)
                    {
                        if (!pr.Value.outside && ( pr.Key.recursiveLockable || pr.Key.IsLockable()))
                        {
                            thingKeys.Add(pr.Key);
                        }
                    }
                    else
                    {
                        if (!pr.Value.requiredPrimary)
                            thingKeys.Add(pr.Key);
                    }
                }

                ListShuffle<ThingInfo>(thingKeys);

                // Shuffled and then entered at a random offset; each candidate is tried once.
                int p1 = random.Range(0, thingKeys.Count);
                for (int i = 0; i < thingKeys.Count; i++)
                {
                    ThingInfo mem = thingKeys[(i + p1) % thingKeys.Count];
                    Log(thingname + " を作るため " + mem.name + " を作れるか試してみる try:" + i.ToString());
                    // A holder that is itself lockable will take the lock, so it is built as
                    // non-primary; otherwise the primary requirement passes up to it.
                    Dictionary<string, object> key = MakeReverseEntry(mem.name, mem.IsLockable()?false: isPrimaryKey, depth + 1);
                    if (key != null)
                    {
                        switch (info.type)
                        {
                            case ThingInfo.ReType.Entrys:
                                Log("ThingInfo.ReType.Entrys:" + thingname + ":" + mem.name);
                                // Entrys: the thing goes into the holder just built.
                                Dictionary<string, object> inst = MakeEntryFromEntrySlotWithObject(thingname, isPrimaryKey, key);
                                if (inst != null)
                                {
                                    return inst;
                                }else
                                {

                                    //このキーオブジェクトは配置に失敗したのでもう使えない
                                    Dictionary<string, object> rootobj = GetRootThings(key);
                                    // The holder built for this failed placement is marked dirty
                                    // through its top entry, if that thing is getable and not yet
                                    // listed, so RemoveUnnecessaryThings can drop it when nothing
                                    // with a uid ends up inside.
                                    ThingInfo rootinfo = Generater2.things[rootobj["Thing"].ToString()];
                                    if (rootinfo.getable != null && !DirtyList.Contains(rootobj))
                                    {
                                        rootobj["Dirty"] = true;
                                        DirtyList.Add(rootobj);
                                    }

                                    //forceだったけども、やめてランダムに試す
                                    return MakeEntryFromEntrySlot(thingname, isPrimaryKey);
                                }
                            case ThingInfo.ReType.Parts:
                                Log("ThingInfo.ReType.Parts:" + thingname);
                                // Parts: the holder was built with its parts, so the thing is one
                                // of them, chosen at random when several match.
                                List<object> parts = FindPartsStack(thingname, key);
                                if (parts != null && parts.Count > 0)
                                {

                                    Log(thingname + " は " + mem.name + " のパーツとして生成" + (isPrimaryKey ? "[PrimaryKye]" : string.Empty));

                                    return parts[random.Range(0, parts.Count)] as Dictionary<string, object>;
                                }
                                break;

                            case ThingInfo.ReType.Locks:
                                // Locks: a lock thing named in the holder's Locks entries is
                                // placed in an open slot as a primary key and passed to MakeLock,
                                // whose result is returned.
                                LogError("本来来ないはず？、Debug用強制Thing作成でのみ来る？？:" + thingname);
                                if (mem.locks != null)
                                {
                                    foreach (ThingInfo.Entry entr in mem.locks)
                                    {
                                        string k = entr.things[random.Range(0, entr.things.Count)];

                                        Dictionary<string, object> obj = MakeEntryFromEntrySlot(k, true);
                                        if (obj == null)
                                        {
                                            LogError("？？？:" + k);
                                        }
                                        else
                                        {
                                            return MakeLock(obj);
                                        }

                                    }
                                }
                                else
                                {
                                    LogError("？？:" + mem.locks);
                                }
                                break;
                        }
                    }
                }

                // A forced attempt that found no holder falls back to any open slot.
                if (force)
                {
                    return MakeEntryFromEntrySlot(thingname, isPrimaryKey);
                }

                LogError("*** " + thingname + " の生成失敗 : " + thingKeys.Count);
            }
            else
            {
                LogError("Fatal Error:" + thingname);
            }

            return null;

        }

        /// <summary>
        /// Each try places one random filler thing as non-primary; failures are only logged, so
        /// fewer than count things may appear.
        /// </summary>
        public void MakeDummyObjects(int count)
        {
            for(int i=0; i < count; i++)
            {
                Log("Dummy生成を試す");
                MakeReverseEntry(dummyList[random.Range(0, dummyList.Count)], false, 0);
            }
        }

        /// <summary>
        /// A thing with no recorded limit is always ready; otherwise it is ready while its
        /// remaining count is above 0. Only slot placement checks this; MakeThing does not.
        /// </summary>
        private bool IsThingCountReady(string thingname)
        {
            if (ThingsMaxCount.ContainsKey(thingname) && ThingsMaxCount[thingname] <= 0)
            {
                Log("IsThingCountReady:" + thingname + ":" + ThingsMaxCount[thingname]);
            }

            return !ThingsMaxCount.ContainsKey(thingname) || ThingsMaxCount[thingname] > 0;
        }

        private void PostProc(string thingname, Dictionary<string, object> jobj)
        {
            // PictureDummy objects get a text of random.Range(1, 2) characters from the first Pict
            // code set found, starting at a random set, written as String with font Pict.
            if(thingname == "PictureDummy")
            {
                int pictlen = random.Range(1, 2);
                int startCodeSet = random.Range(0, codeSets.Count);

                for (int i = 0; i < codeSets.Count; i++)
                {
                    int setno = (startCodeSet + i) % codeSets.Count;
                    string fontstr = Lannedex.Util.JsonPath.getString(codeSets[setno], "font", string.Empty);
                    if (fontstr == "Pict")
                    {
                        string codestr = CodeSet[setno];
                        string unlockcodestr = MakeRandomCode(pictlen, codestr.Length, false); // digits, acceptContinuity
                        string strcode = string.Empty;
                        for (int j = 0; j < unlockcodestr.Length; j++)
                        {
                            strcode += codestr[int.Parse(unlockcodestr.Substring(j, 1))];
                        }

                        jobj["String"] = strcode;
                        jobj["Font"] = "Pict";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the output object for thingname: identity, event, placement from entry, color,
        /// its parts (built recursively) and its open slots, then records parent in RoomStack. Logs
        /// and returns null for unknown names.
        /// </summary>
        public Dictionary<string, object> MakeThing(string thingname, ThingInfo.Entry entry, Dictionary<string, object> parent)
        {
            if (things.ContainsKey(thingname))
            {
                ThingInfo info = things[thingname];
                Dictionary<string, object> res = new Dictionary<string, object>();
                res["Thing"] = thingname;
                res["Iid"] = iidCount++;

                if (info.raw.ContainsKey("Event"))
                {
                    res["Event"] = info.raw["Event"];
                }


                Log("MakeThing:" + thingname + ":iid:" + (iidCount - 1));
                // The remaining count starts at MaxCount on the first make and drops on each make,
                // so with MaxCount 2 a third slot placement is refused.
                if (info.raw.ContainsKey("MaxCount"))
                {
                    if (!ThingsMaxCount.ContainsKey(thingname))
                    {
                        ThingsMaxCount[thingname] = Lannedex.Util.JsonPath.objectToInt(info.raw["MaxCount"], 0);
                    }
                    ThingsMaxCount[thingname]--;
                }

                if (entry != null)
                {
                    Vector3 scale = Vector3.one;
                    if (entry.scl.magnitude != 0)
                    {
                        res["Scl"] = new List<object>(new object[] { entry.scl.x, entry.scl.y, entry.scl.z });
                        scale = entry.scl;
                    }

                    // ConstPos replaces entry position and offset; otherwise Pos is the entry
                    // position plus the thing's offset scaled by the entry scale, so pos (1, 0,
                    // 0), offset (0, 0.5, 0) and scale (2, 2, 2) give (1, 1, 0). A zero result
                    // writes no Pos.
                    if (entry.raw.ContainsKey("ConstPos"))
                    {
                        Vector3 sz = Lannedex.Util.JsonPath.getVector3(entry.raw, "ConstPos", Vector3.zero);
                        res["Pos"] = new List<object>(new object[] { sz.x, sz.y, sz.z });
                    }
                    else if (entry.pos.magnitude != 0 || info.offset.magnitude != 0)
                    {
                        float x = entry.pos.x;
                        float y = entry.pos.y;
                        float z = entry.pos.z;

                        if (info.offset.magnitude != 0)
                        {
                            x += info.offset.x * scale.x;
                            y += info.offset.y * scale.y;
                            z += info.offset.z * scale.z;
                        }
                        res["Pos"] = new List<object>(new object[] { x, y, z });
                    }


                    // ConstRot replaces the rotation. Otherwise each axis with a random range gets
                    // (random.Value() - 0.5) times that range, composed with the entry rotation; a
                    // range of 40 and a draw of 0.75 add 10 degrees. Entry and thing ranges are
                    // summed.
                    if (entry.raw.ContainsKey("ConstRot"))
                    {
                        Vector3 sz = Lannedex.Util.JsonPath.getVector3(entry.raw, "ConstRot", Vector3.zero);
                        res["Rot"] = new List<object>(new object[] { sz.x, sz.y, sz.z });
                    }else if (entry.rot.magnitude != 0 || entry.randRot.magnitude != 0 || info.randRot.magnitude != 0)
                    {
                        float x = entry.rot.x;
                        float y = entry.rot.y;
                        float z = entry.rot.z;

                        Vector3 randRot = entry.randRot + info.randRot;

                        if (randRot.magnitude != 0)
                        {
                            Quaternion qx = Quaternion.Euler(randRot.x != 0 ? ((float)random.Value() - 0.5f) * randRot.x : 0,
                                                             randRot.y != 0 ? ((float)random.Value() - 0.5f) * randRot.y : 0,
                                                             randRot.z != 0 ? ((float)random.Value() - 0.5f) * randRot.z : 0);
                            Quaternion qm = Quaternion.Euler(x, y, z);
                            Quaternion qmx = qm * qx;
                            Vector3 vec3 = qmx.eulerAngles;
                            x = vec3.x;
                            y = vec3.y;
                            z = vec3.z;
                        }
                        res["Rot"] = new List<object>(new object[] { x, y, z });
                    }

                    if (!string.IsNullOrEmpty(entry.name))
                    {
                        res["Name"] = entry.name;
                    }

                    if (entry.under)
                    {
                        res["Under"] = true;
                    }

                    if (entry.outside)
                    {
                        res["Outside"] = true;
                    }

                    if (entry.group > 0)
                    {
                        res["Group"] = entry.group;
                    }
                }


                // Colors go round-robin through the ColorSet list for the thing's colorType; with
                // 3 colors, the fifth thing of that type gets index 1.
                if (ColorSet.ContainsKey(info.colorType))
                {
                    List<object> p = ColorSet[info.colorType] as List<object>;
                    res["Color"] = p[ColorCount[info.colorType] % p.Count].ToString();
                    ColorCount[info.colorType]++;
                }



                // Each Parts entry yields at most one part, its thing chosen at random from the
                // entry's list; the list is registered in PartsStack so MakeReverseEntry can find
                // parts later.
                if (info.parts != null)
                {
                    List<object> partslist = new List<object>();

                    res["Parts"] = partslist;

                    for (int i = 0; i < info.parts.Count; i++)
                    {
                        int p1 = random.Range(0, info.parts[i].things.Count);
                        ThingInfo.Entry p = info.parts[i];
                        Dictionary<string, object> obj = MakeThing(p.things[p1], p, res);
                        if (obj != null)
                        {
                            partslist.Add(obj);
                        }
                    }

                    PartsStack[res] = partslist;
                }

                // Each Entrys definition becomes an EntrySlot, padded by the pad of the entry this
                // object was placed through.
                for (int i = 0; info.entrys != null && i < info.entrys.Count; i++)
                {
                    new EntrySlot(this, res, info, info.entrys[i], entry.pad[0], entry.pad[1]);
                }

                if (info.raw.ContainsKey("PostProc"))
                {
                    PostProc(thingname, res);
                }

                // The parent link is written last, after parts and slots; the parts already point
                // to res.
                RoomStack[res] = parent;
                return res;
            }

            LogError("Fatal Error : " + thingname);


            return null;
        }
    }
}
