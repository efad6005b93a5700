/*
 * Keeps the game's research levels in a lazily created singleton. Init builds one TechLevel per
 * configured level, marks each as completed or in progress from the player's research records,
 * groups the levels by their tech, and then subscribes to record changes. After Init, the change
 * and remove handlers keep level states, the current research and the completed count in step with
 * the records. The query methods read the per-tech sorted lists to get ranks, bonuses, power gains
 * and next levels. Dispose unhooks the handlers and drops the singleton, so the next access to
 * inst yields a fresh manager that needs Init again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DB;

public class ResearchManager
{
    /// <summary>
    /// Every configured level, keyed by its internal ID; Init fills it once and all lookups read
    /// it.
    /// </summary>
    private Dictionary<long, TechLevel> _techLevels = new Dictionary<long, TechLevel>();
    /// <summary>
    /// Maps a level's string ID to its internal ID; when two levels share an ID, the first one seen
    /// in config wins.
    /// </summary>
    private Dictionary<string, long> _techLevelIDs = new Dictionary<string, long>();
    /// <summary>
    /// The level whose research record has a running job, or null when none is known.
    /// </summary>
    private TechLevel _currentTech = null;
    /// <summary>
    /// Levels grouped by their tech's internal ID and sorted with TechLevel's default comparison;
    /// the index-based queries below treat level n as sitting at index n-1.
    /// </summary>
    private Dictionary<long, List<TechLevel>> _sortedTechLevelsOfTechID = new Dictionary<long, List<TechLevel>>();
    /// <summary>
    /// Guards Init so that a second call does nothing until Dispose resets it.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Returns null rather than throwing when the internal ID is unknown, since TryGetValue leaves
    /// the out value at its default.
    /// </summary>
    public TechLevel GetTechLevel(long internalId)
    {
        TechLevel level;
        _techLevels.TryGetValue(internalId, out level);
        return level;
    }

    public bool Contains(int internalId)
    {
        return _techLevels.ContainsKey(internalId);
    }

    /// <summary>
    /// Number of levels seen as completed: Init counts them from the records, and each record
    /// change that reports a job ID of zero adds one.
    /// </summary>
    public int CompleteCount { get; set; }

    private static ResearchManager _singleton = null;
    /// <summary>
    /// Created on first access; Dispose clears it, so a later access builds a new instance.
    /// </summary>
    public static ResearchManager inst
    {
        get
        {
            if (_singleton == null)
            {
                _singleton = new ResearchManager();
            }
            return _singleton;
        }
    }

    /// <summary>
    /// Scans the string-to-internal map for the key whose internal ID matches; returns an empty
    /// string when none does.
    /// </summary>
    public string ResearchInternalId2ID(int researchId)
    {
        foreach(var key in inst._techLevelIDs.Keys)
        {
            if(inst._techLevelIDs[key] == researchId)
            {
                return key;
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// A removed research record returns its level to Available and clears the current research,
    /// whichever level that was.
    /// </summary>
    private void OnDataRemove(long itemID) {
        _techLevels[itemID].SetState(TechLevel.ResearchState.Available);
        _currentTech = null;
    }

    /// <summary>
    /// A record with a positive job ID marks its level as in progress and makes it current. A job
    /// ID of zero marks it completed, adds one to CompleteCount, clears the current research if it
    /// was this level, shows a toast and plays a sound. A missing record or a negative job ID
    /// changes nothing.
    /// </summary>
    private void OnDataChange(long itemID)
    {
        var researchID = itemID;
        DB.ResearchData data = DB.DBManager.inst.DB_Research.Get(researchID);
        if (data != null)
        {
            var jobID = data.jobId;
            if (jobID > 0)
            {
                _techLevels[researchID].SetState(TechLevel.ResearchState.InProgress);
                _currentTech = _techLevels[researchID];
            }
            else if (jobID == 0)
            {
                _techLevels[researchID].SetState(TechLevel.ResearchState.Completed);
                CompleteCount++;
                if (_currentTech != null && researchID == _currentTech.InternalID)
                    _currentTech = null;
                ToastManager.Instance.AddBasicToast("toast_research_timer_complete", "Research_Name", _techLevels[researchID].Name, "Level", _techLevels[researchID].Level.ToString());
                AudioManager.Instance.PlaySound("sfx_city_research", false);
            }
        }
    }

    public TechLevel CurrentResearch
    {
        get
        {
            return _currentTech;
        }
    }

    /// <summary>
    /// Finds the highest completed level of the given tech by scanning every level; returns 0 for a
    /// null tech or for one with no completed level. Example: levels 1 and 2 completed and level 3
    /// in progress gives 2.
    /// </summary>
    public int Rank(Tech tech)
    {
        TechLevel techLevel = null;
        if (tech != null)
        {
            var iter = _techLevels.GetEnumerator();
            while (iter.MoveNext())
            {
                if (iter.Current.Value != null)
                {
                    if (iter.Current.Value.Tech != null)
                    {
                        if (iter.Current.Value.Tech.InternalID == tech.InternalID)
                        {
                            if (iter.Current.Value.IsCompleted)
                            {
                                if (techLevel == null)
                                    techLevel = iter.Current.Value;
                                else if (techLevel.Level < iter.Current.Value.Level)
                                {
                                    techLevel = iter.Current.Value;
                                }
                            }
                        }
                    }
                }
            }
            
           
        }
        return techLevel == null ? 0 : techLevel.Level;
    }

    /// <summary>
    /// True when the tech's highest completed level reaches this level's number, so level 2 counts
    /// as researched once Rank returns 2 or more; an unknown ID gives false.
    /// </summary>
    public bool IsResearched(string techLevelID)
    {
        if (_techLevelIDs.ContainsKey(techLevelID))
        {
            TechLevel tl = _techLevels[_techLevelIDs[techLevelID]];
            int lv = Rank(tl.Tech);
            return lv >= tl.Level;
        }
        return false;
    }

    /// <summary>
    /// Does nothing until GameEngine reports available, so it can be called again later to finish
    /// setup. The records pass must run after the levels are built, because it indexes _techLevels
    /// by each record's key.
    /// </summary>
    public void Init()
    {
        if (!_initialized)
        {
            if (GameEngine.IsAvailable)
            {
                CompleteCount = 0;
                _techLevels.Clear();
                _techLevelIDs.Clear();
                _sortedTechLevelsOfTechID.Clear();
                foreach (TechLevelData data in ConfigManager.inst.DB_TechLevels.Values)
                {
                    _techLevels.Add(data.InternalID, new TechLevel(data));
                    if(!_techLevelIDs.ContainsKey(data.ID))
                        _techLevelIDs.Add(data.ID, data.InternalID);
                }

                // Records with job ID 0 count as completed. Any other job ID marks the level in
                // progress and makes it current, so with several such records the last one
                // enumerated stays current.
                foreach (KeyValuePair<long, ResearchData> keyValuePair in DB.DBManager.inst.DB_Research.Datas)
                {
                    if (keyValuePair.Value.jobId == 0)
                    {
                        _techLevels[keyValuePair.Key].SetState(TechLevel.ResearchState.Completed);
                        CompleteCount++;
                    }
                    else
                    {
                        _techLevels[keyValuePair.Key].SetState(TechLevel.ResearchState.InProgress);
                        _currentTech = _techLevels[keyValuePair.Key];
                    }
                }
                // Each level is appended to its tech's list, and the list is re-sorted after every
                // add, so every list is sorted once the loop ends.
                var enumerator = inst._techLevels.GetEnumerator();
                while(enumerator.MoveNext())
                {                    
                    if(!_sortedTechLevelsOfTechID.ContainsKey(enumerator.Current.Value.Tech.InternalID))
                    {
                        _sortedTechLevelsOfTechID[enumerator.Current.Value.Tech.InternalID] = new List<TechLevel>();
                    }
                    _sortedTechLevelsOfTechID[enumerator.Current.Value.Tech.InternalID].Add(enumerator.Current.Value);
                    _sortedTechLevelsOfTechID[enumerator.Current.Value.Tech.InternalID].Sort();
                }
                // The handlers are hooked only after the tables are built, because they index
                // _techLevels directly.
                DB.DBManager.inst.DB_Research.onDataChanged += OnDataChange;
                DB.DBManager.inst.DB_Research.onDataRemove += OnDataRemove;
                _initialized = true;
            }
        }
    }

    /// <summary>
    /// Clears the lookups, drops the lazily built building map so it is rebuilt on next use,
    /// unhooks the record handlers and releases the singleton.
    /// </summary>
    public void Dispose()
    {
        if (_initialized)
        {
            _techLevels.Clear();
            _techLevelIDs.Clear();
            _currentTech = null;

            if(buildingInternalIDMap != null)
            {
                buildingInternalIDMap.Clear();
                buildingInternalIDMap = null;
            }
            
            DB.DBManager.inst.DB_Research.onDataChanged -= OnDataChange;
            DB.DBManager.inst.DB_Research.onDataRemove -= OnDataRemove;
            _initialized = false;
            _singleton = null;
        }
    }

    /// <summary>
    /// Builds a new dictionary on each call, holding only the configured techs whose tree field
    /// equals tree.
    /// </summary>
    public Dictionary<long, Tech> TechsOfTree(int tree)
    {
        var techs = ConfigManager.inst.DB_Techs.Techs;
        Dictionary<long, Tech> techsOfTree = new Dictionary<long, Tech>();
        foreach (KeyValuePair<long, Tech> entry in techs)
            if (entry.Value.tree == tree)
                techsOfTree.Add(entry.Key, entry.Value);
        return techsOfTree;
    }

    /// <summary>
    /// Counts the levels that belong to the tech, compared by its string ID; UpdateBonus in the
    /// state popup shows this count as the denominator of its level label.
    /// </summary>
    public int GetTechSteps(Tech tech)
    {
        int count = 0;
        var iter = _techLevels.GetEnumerator();
        while (iter.MoveNext())
        {
            if (iter.Current.Value.Tech.ID == tech.ID)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Scans all levels for the one with Level 1 that belongs to the same tech; returns null when
    /// the tech has no level 1.
    /// </summary>
    public TechLevel FirstLevelOfSameTechLevel(TechLevel techLevel)
    {
        if (techLevel == null)
        {
            Debug.LogError("techlevel should not be null ==============");
        }
        foreach (var pair in _techLevels)
            if (pair.Value.Tech.ID == techLevel.Tech.ID && pair.Value.Level == 1)
                return pair.Value;

        return null;
    }

    /// <summary>
    /// Reads the job ID from this level's research record; zero is the value the change handler
    /// treats as completed.
    /// </summary>
    public long GetJobId(TechLevel techLevel)
    {
        return DB.DBManager.inst.DB_Research.Get(techLevel.InternalID).jobId;
    }

    /// <summary>
    /// Returns the entry at index Level, which is level n+1 when level n sits at index n-1.
    /// Example: Level 2 of a tech with three levels returns the third entry; Level 3 returns null.
    /// </summary>
    public TechLevel NextTechLevelOfSameTech(TechLevel techLevel)
    {
        var allLevels = _sortedTechLevelsOfTechID[techLevel.Tech.InternalID];
        if (allLevels.Count > techLevel.Level)
            return allLevels[techLevel.Level];
        else
            return null;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a tech internal ID that has no levels.
    /// </summary>
    public List<TechLevel> TechLevelList(long techInternalID)
    {
        return _sortedTechLevelsOfTechID[techInternalID];
    }

    /// <summary>
    /// The bonus already granted is the first effect's modifier of the previous level, at index
    /// Level-2. Example: Level 3 reads the second entry; Level 1 returns 0.
    /// </summary>
    public float CurrentBonus(TechLevel techLevel)
    {
        var allLevels = _sortedTechLevelsOfTechID[techLevel.Tech.InternalID];
        if (techLevel.Level > 1)
        {
            return allLevels[techLevel.Level - 2].Effects[0].Modifier;
        }
        return 0;
    }

    /// <summary>
    /// Returns the first effect's modifier of this level itself, at index Level-1, when Level does
    /// not exceed the number of levels; otherwise returns 0.
    /// </summary>
    public float NextRank(TechLevel techLevel)
    {
        var allLevels = _sortedTechLevelsOfTechID[techLevel.Tech.InternalID];
        if (techLevel.Level <= allLevels.Count)
            return allLevels[techLevel.Level - 1].Effects[0].Modifier;

        return 0;
    }

    /// <summary>
    /// Power gained by this level alone is its Power minus the previous level's. Example: 150 at
    /// level 3 and 100 at level 2 gives 50; level 1 returns its full Power.
    /// </summary>
    public int GetPowerAdded(TechLevel currentLevel)
    {
        var allLevels = _sortedTechLevelsOfTechID[currentLevel.Tech.InternalID];
        if (currentLevel.Level > 1)
            return currentLevel.Power - allLevels[currentLevel.Level - 2].Power;
        return currentLevel.Power;
    }

    public bool IsTheSameTech(TechLevel a,TechLevel b)
    {
        return a.Tech.InternalID == b.Tech.InternalID;
    }

    /// <summary>
    /// Built lazily by GetUnlockTechLevel and cleared by Dispose.
    /// </summary>
    private Dictionary<long, List<TechLevel>> buildingInternalIDMap;

    /// <summary>
    /// On the first call, groups levels by the first entry of RequiredBuildings and adds only level
    /// 1 entries, so a building whose levels are all above 1 still gets an empty list. An unknown
    /// building ID returns a fresh empty list.
    /// </summary>
    public List<TechLevel> GetUnlockTechLevel(long buildingInternalID)
    {
        if (buildingInternalIDMap == null)
        {
            buildingInternalIDMap = new Dictionary<long, List<TechLevel>>();

            foreach (var pair in _techLevels)
            {
                int intID = pair.Value.RequiredBuildings[0];
                if(!buildingInternalIDMap.ContainsKey(intID))
                    buildingInternalIDMap.Add(intID, new List<TechLevel>());

                if(pair.Value.Level == 1)
                    buildingInternalIDMap[intID].Add(pair.Value);
            }
        }

        if (buildingInternalIDMap.ContainsKey(buildingInternalID))
            return buildingInternalIDMap[buildingInternalID];
        else
            return new List<TechLevel>();

    }
}
